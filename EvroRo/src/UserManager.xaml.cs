/*
 * Shows the user accounts in a list view, marking a user as admin when any permission rows come
 * back for them, and lets header clicks sort the list. fillUserList reloads vwUsers when the
 * control loads and each time UserEdit raises UserTableChanged, then applies the last header sort
 * again. The header handler turns the header text into a column name through headerLookup, flips
 * the direction on repeated clicks of one header, and keeps the header and direction that
 * fillUserList reuses. Dispose empties the data set and unsubscribes from UserTableChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;
using EvroRo.Utils;

namespace EvroRo
{
    public partial class UserManager : UserControl, IDisposable
    {

        #region Vars

        /// <summary>
        /// Holds the vwUsers table whose rows feed the list view after each reload.
        /// </summary>
        private dsUsers dataSetUsers = new dsUsers();

        #endregion

        #region Headers

        /// <summary>
        /// Maps the header text shown in the grid to the vwUsers column used as the sort property.
        /// "Is Admin" sorts on Note, which holds "Yes" or a single space.
        /// </summary>
        private Hashtable headerLookup = new Hashtable
        {
            { "Name", "FullName" },
            { "Username", "UserName" },
            { "Company/Organization", "Department" },
            { "Registered", "CreatedDate" },
            { "Is Admin", "Note" }
        };

        #endregion

        public UserManager()
        {
            InitializeComponent();
            UserEdit.UserTableChanged += new UserEdit.UserTableChangedEvent(UserEdit_UserTableChanged);
        }

        public void Dispose()
        {
            dataSetUsers.Clear();
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor.
            UserEdit.UserTableChanged -= new UserEdit.UserTableChangedEvent(UserEdit_UserTableChanged);
        }

        #region Vital

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            fillUserList();
        }
        private void fillUserList()
        {
            try
            {

                // Drops the rows of an earlier fill before fetching again.
                dataSetUsers.vwUsers.Rows.Clear();
                DataMgrSqliteCTV.Instance.DDM_FetchUsers(dataSetUsers);
                // The column is added only on the first fill; adding a column name that already
                // exists would throw on later reloads.
                if (!dataSetUsers.vwUsers.Columns.Contains("IsAdmin"))
                {
                    dataSetUsers.vwUsers.Columns.Add("IsAdmin", typeof(bool));
                }

                dsPermissions.PermissionDataTable dtPerms = new dsPermissions.PermissionDataTable();
                foreach (dsUsers.vwUsersRow r in dataSetUsers.vwUsers)
                {
                    // One permission table is reused for every user, so it is cleared so that the
                    // count reflects only this user.
                    dtPerms.Rows.Clear();
                    DataMgrSqliteCTV.Instance.DDM_FetchUserPermissions(r.UserID, dtPerms);

                    r.BeginEdit();
                    // Any permission row counts as admin. Two rows give Note "Yes" and IsAdmin
                    // true, and zero rows give a space and false.
                    if (dtPerms.Rows.Count > 0)
                    {
                        r.Note = "Yes";
                        r["IsAdmin"] = true;
                    }
                    else
                    {
                        r.Note = " ";
                        r["IsAdmin"] = false;
                    }
                    r.EndEdit();
                    // Marks the row unchanged so these computed values are not left as pending
                    // edits.
                    r.AcceptChanges();

                }

                // Select returns a DataRow array ordered by FullName. Sort later replaces that
                // order with a sort on the view over the array.
                listViewUsers.ItemsSource = dataSetUsers.vwUsers.Select("", "FullName ASC");
                // The new source has no sort of its own, so the column sort the header shows is
                // applied again.
                if (_lastHeaderClicked != null)
                    Sort(headerLookup[_lastHeaderClicked.Column.Header as string].ToString(), _lastDirection);

            }
            catch (Exception err)
            {
                // Builds a "ControlName.MethodName" label for both the log entry and the error
                // dialog.
                string strError = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strError, err);
                ErrorDetails.Show(strError + "\n" + err);
            }
        }

        #endregion

        #region Buttons

        private void buttonUserEdit_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the blur object when the block ends, also after a caught
            // exception.
            using (new BlurThis(this, 500))
            {
                try
                {
                    Button s = (Button)sender;
                    // The button's Tag carries the user ID. A Tag that cannot be converted throws
                    // and ends up in the catch below.
                    int userID = Convert.ToInt32(s.Tag);
                    UserEdit.Show(dataSetUsers.vwUsers.FindByUserID(userID), popUpEditUser);
                }
                catch (Exception err)
                {
                    string strError = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                    CDELogging.CDELOG_WriteLogEntry(strError, err);
                    ErrorDetails.Show(strError + "\n" + err);
                }
            }
        }

        #endregion

        #region Headers

        /// <summary>
        /// These two fields are shared with fillUserList, which uses them to sort a new source
        /// again.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
                if (headerClicked == null || headerClicked.Column == null) { return; }
                ListSortDirection direction = ListSortDirection.Ascending;
                string name = (headerClicked.Column.Header as string);
                // Headers that are not in headerLookup are ignored, so clicking them neither sorts
                // nor moves the arrow.
                if (!headerLookup.ContainsKey(name)) { return; }

                if (headerClicked != null)
                {
                    // Trace: the first click on "Name" gives Ascending, a second gives Descending,
                    // and a third gives Ascending again. A click on "Username" after that starts
                    // at Ascending.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }

                    name = headerLookup[name].ToString();
                    Sort(name, direction);

                    if (headerClicked != null)
                    {
                        if (_lastHeaderClicked != null)
                        {
                            // Clears the arrow from the previous header first. When the same
                            // header is clicked again, its arrow is cleared and then set again
                            // below.
                            _lastHeaderClicked.Column.HeaderTemplate = null;
                        }

                        if (direction == ListSortDirection.Ascending)
                        {
                            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                        }
                        else
                        {
                            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                        }
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
            catch (Exception err)
            {
                string strError = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strError, err);
                ErrorDetails.Show(strError + "\n" + err);
            }
        }
        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorts through the default view of the current ItemsSource. Clearing first keeps just
            // one sort key active.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listViewUsers.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        #endregion

        #region Us

        private void popUpEditUser_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Reloads the list after an edit changes the user table, keeping the current header sort.
        /// </summary>
        private void UserEdit_UserTableChanged()
        {
            fillUserList();
        }

        #endregion
    }

}
