/*
 * A popup editor for one user row. Show builds a fresh editor, copies the row into its boxes with
 * fill and places the editor in the popup. buttonSave validates the input, writes the trimmed text
 * back to the row, saves it through DataMgrSqliteCTV, and then changes the Administrator
 * permission if the checkbox changed. Only after all of that succeeds does it close the popup and
 * raise UserTableChanged.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvroRo.Data;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for UserEdit.xaml: edits a user (or adds one, for a row whose UserID is
    /// -1) in the popup it is given. A row with an IsAdmin column also sets the Administrator
    /// role.
    /// </summary>
    public partial class UserEdit : UserControl
    {
        public delegate void UserTableChangedEvent();
        /// <summary>
        /// Static, so every handler hears saves from every editor. It is raised with no arguments
        /// after each successful save.
        /// </summary>
        public static event UserTableChangedEvent UserTableChanged;

        dsUsers.vwUsersRow user;
        Popup popup;

        public UserEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The popup's Child must be a Grid; the editor replaces what it holds.
        /// </summary>
        public static void Show(dsUsers.vwUsersRow row, Popup popup)
        {
            UserEdit edit = new UserEdit();
            edit.user = row;
            edit.popup = popup;
            // fill runs before the editor is put in the popup, so the boxes already hold the row
            // when the popup opens.
            edit.fill();

            Grid grid = (Grid)popup.Child;
            // Clearing the grid drops any editor left over from an earlier Show.
            grid.Children.Clear();
            grid.Children.Add(edit);
            popup.IsOpen = true;
        }

        private bool hasAdminColumn
        {
            get { return user.Table.Columns.Contains("IsAdmin"); }
        }

        private void fill()
        {
            textBoxFirstName.Text = user.FirstName;
            textBoxLastName.Text = user.LastName;
            textBoxUserName.Text = user.UserName;
            textBoxDepartment.Text = user.Department;
            textBoxAddress.Text = user.Address;
            textBoxCity.Text = user.City;
            textBoxState.Text = user.State;
            textBoxZip.Text = user.Zip;
            textBoxPhone.Text = user.HomePhone;
            checkBoxAdmin.IsEnabled = hasAdminColumn;
            // The box is checked only when the column exists and holds a bool true. DBNull or a
            // missing column leaves it cleared.
            checkBoxAdmin.IsChecked = hasAdminColumn && user["IsAdmin"] is bool && (bool)user["IsAdmin"];
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks use the trimmed text, so a name made only of spaces fails validation.
                if (textBoxFirstName.Text.Trim().Length <= 0 || textBoxLastName.Text.Trim().Length <= 0 || textBoxUserName.Text.Trim().Length <= 0)
                {
                    MessageBoxEX.Show("First name, last name and username are required.", "User", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The row is changed here, before the save. If the save below throws, the row
                // keeps these new values in memory.
                user.FirstName = textBoxFirstName.Text.Trim();
                user.LastName = textBoxLastName.Text.Trim();
                user.UserName = textBoxUserName.Text.Trim();
                user.Department = textBoxDepartment.Text.Trim();
                user.Address = textBoxAddress.Text.Trim();
                user.City = textBoxCity.Text.Trim();
                user.State = textBoxState.Text.Trim();
                user.Zip = textBoxZip.Text.Trim();
                user.HomePhone = textBoxPhone.Text.Trim();
                // An empty box keeps the stored password.
                if (passwordBox.Password.Length > 0)
                {
                    user.Password = Passwords.HashPassword(passwordBox.Password);
                }

                DataMgrSqliteCTV.Instance.DDM_UserAction(user);

                if (hasAdminColumn)
                {
                    // IsAdmin is read from the row, not from the box. The box never writes back,
                    // so the row still holds the value fill showed.
                    bool wasAdmin = user["IsAdmin"] is bool && (bool)user["IsAdmin"];
                    bool isAdmin = checkBoxAdmin.IsChecked == true;
                    if (wasAdmin != isAdmin)
                    {
                        dsPermissions.RoleDataTable roles = new dsPermissions.RoleDataTable();
                        DataMgrSqliteCTV.Instance.DDM_FetchRoles(roles);
                        // Sums RoleID over the rows named Administrator. With exactly one such row
                        // whose RoleID is 3, the result is 3.
                        int adminRole = Convert.ToInt32(roles.Compute("sum(RoleID)", "Name = 'Administrator'"));
                        // The last argument is !isAdmin, which is true when the box went from
                        // checked to cleared.
                        DataMgrSqliteCTV.Instance.DDM_SavePermission(user.UserID, adminRole, Login.UserIdLoggedIn, !isAdmin);
                    }
                }

                // Reached only when every step above succeeds. A failure leaves the popup open and
                // shows the error.
                popup.IsOpen = false;
                if (UserTableChanged != null)
                    UserTableChanged();
            }
            catch (Exception ex)
            {
                // Name is the control's own Name, which may be empty.
                string methodName = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(methodName, ex);
                ErrorDetails.Show(methodName + "\n" + ex);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the row, since edits stay in the boxes until Save.
            popup.IsOpen = false;
        }
    }
}
