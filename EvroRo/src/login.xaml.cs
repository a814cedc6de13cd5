/*
 * Login window that lists active users, checks the entered password and hands the user row to a
 * Portal window, hiding itself while the portal is open. Each prepareLogin fills the user list and
 * starts a half-second timer. On the first tick that timer may show the first-run wizard; on later
 * ticks it may close the window. A successful login opens the portal after one second. The
 * portal's LoggedOut event brings this window back, and ExitApp shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Data;
using System.Text;
using Microsoft.Win32;
using System.Configuration;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;
using EvroRo.Utils;


namespace EvroRo
{
  public partial class Login : System.Windows.Window
  {
    private enum VerifyPswd
    {
      PositiveMatch,
      NegativeMatch,
      ChangePassword
    }
    /// <summary>
    /// Returns 0 when nobody is logged in, that is before a login and after prepareLogin clears
    /// userrow.
    /// </summary>
    public static int UserIdLoggedIn
    {
      get
      {
        if (userrow != null)
          return userrow.UserID;
        return 0;
      }
    }
    public static dsUsers.vwUsersRow UserLoggedIn
    {
      get
      {
        return userrow;
      }
      // Set-once: a value is taken only while userrow is null, so a logged-in user cannot be
      // replaced until prepareLogin clears it.
      set
      {
        if(userrow == null)
          userrow = value;
      }
    }

    Portal portal;
    /// <summary>
    /// Static, so UserIdLoggedIn and UserLoggedIn expose the logged-in user to code holding no
    /// reference to this window.
    /// </summary>
    static dsUsers.vwUsersRow userrow;
    dsUsers userDS = new dsUsers();
    bool firstStart=true;
    bool nousers =false;
    bool recoveryMode;
    /// <summary>
    /// Kept in a field so the same delegate instance can later be removed from
    /// UserEdit.UserTableChanged.
    /// </summary>
    UserEdit.UserTableChangedEvent recoveryDone;
    TextBlock textBlockVersion;

    public Login()
    {
      InitializeComponent();

      // Insert code required on object creation below this point.
      // set path to data file
      string path = PathHelper.GetSqlitePath();
      // Set before any DDM_ call in this window; CreateDatabase gets the trainingsite.sql script
      // from the application folder.
      DataMgrSqliteCTV.Instance.SqlConnectionString = "data source=" + path;
      DataMgrSqliteCTV.CreateDatabase(path, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trainingsite.sql"));

      // hook up to the recovery event, will pop up with this login window after the record is updated
      recoveryDone = new UserEdit.UserTableChangedEvent(UserEdit_UserTableChanged);
    }

    #region Event Handlers
    private void buttonLogin_Click(object sender, RoutedEventArgs e)
    {
      processLogin();
    }

    private void buttonExit_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Dispose runs before Close on the portal. An error from either is logged and shown, and
        // this window closes regardless.
        if (portal != null)
        {
          portal.Dispose();
          portal.Close();
          portal = null;
        }
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
      // close this window
      this.Close();
    }

    private void buttonRegister_Click(object sender, RoutedEventArgs e)
    {
      processRegistration();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      prepareLogin();
      // get a reference to our version label on the title bar from the window template
      Object versionElement= this.Template.FindName("textBlockVersion", this);
      // textBlockVersion stays null when the template has no element of that name.
      if (versionElement != null)
        textBlockVersion = (TextBlock)versionElement;
    }
    private void passwordBoxPswd_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.Return)
      {
        processLogin();
      }
    }
    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      buttonExit_Click(sender, e);
    }
    #endregion
    private void prepareLogin()
    {
      try
      {
        Loading = false;
        comboBoxName.Items.Clear();
        userDS.Clear();
        // Clearing userrow lets UserLoggedIn be set again and makes UserIdLoggedIn return 0.
        userrow = null;
        Warning = "";

        // fetch users for login combo box
        DataMgrSqliteCTV.Instance.DDM_FetchUsers(userDS);
        // The empty filter selects every row, and the sort orders them by FullName.
        DataRow[] rows = userDS.vwUsers.Select("", "FullName ASC");
        nousers = false;
        for (int i = 0; i < rows.Length; i++)
        {
          dsUsers.vwUsersRow row = rows[i] as dsUsers.vwUsersRow;
          if (row.Status > 0) // 0 marks a deleted user, do not show
          {
            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Content = row.FullName + " - " + row.UserName;
            cbi.ToolTip = row.FullName;
            // The Tag carries UserID, which processLogin uses to find the row again.
            cbi.Tag = row.UserID;
            cbi.Style = (System.Windows.Style)this.FindResource("ComboBoxItemDark");
            comboBoxName.Items.Add(cbi);
          }
        }
        // Only shown users count, so a database holding only deleted users also sets nousers.
        if (comboBoxName.Items.Count <= 0)
        {
          nousers = true;
        }
        comboBoxName.Text = "";
        // create a timer so the first run window appears on top
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Enabled = false;
        // One-shot 500 ms delay; timer_Tick disposes it and runs firstRunLogin. Every
        // prepareLogin, including after a logout, starts a new one.
        timer.Interval = 500;
        timer.Tick += new EventHandler(timer_Tick);
        timer.Enabled = true;
      }
      catch (Exception error)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, error);
        ErrorDetails.Show(msg + "\n" + error);
      }
    }

    private void processLogin()
    {
      try
      {
        // Text typed without picking an item passes this check but leaves SelectedItem null, which
        // ends in the catch below.
        if (comboBoxName.Text == "")
        {
          Warning = "Please select a Name and Password to login.";
          Loading = false;
          return;
        }
        Loading = true;
        VerifyPswd matchStatus = VerifyPswd.PositiveMatch;
        ComboBoxItem cbi = (ComboBoxItem)comboBoxName.SelectedItem;
        int id = Convert.ToInt32(cbi.Tag);
        userrow = userDS.vwUsers.FindByUserID(id);
        // verifyPassword compares the password box with this stored value; the box is cleared
        // whatever the result.
        matchStatus = verifyPassword(userrow.Password);
        passwordBoxPswd.Password = "";
        if (matchStatus != VerifyPswd.PositiveMatch)
        {
          Warning = "Entered password is incorrect. Please try again.";
          Loading = false;
          return;
        }

        // open the portal for this user after a short delay
        System.Windows.Forms.Timer timerPortal = new System.Windows.Forms.Timer();
        // The connecting grid stays visible during this wait; portalLogin stops the timer and
        // opens the portal.
        timerPortal.Interval = 1000; //1s wait
        timerPortal.Tick += new EventHandler(portalLogin);
        timerPortal.Start();

        // reset the title bar color
        this.recoveryMode = false;
        // Only a successful login leaves recovery mode and turns the title text back from green to
        // white.
        textBlockVersion.Foreground = System.Windows.Media.Brushes.White;
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
        Loading = false;
      }

    }

    private void portalLogin(object sender, EventArgs e)
    {
      // Stopping the timer makes the portal open once per login.
      System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
      timer.Stop();

      // show the DDL/Portal
      if (portal == null)
      {
        // The portal is created once and reused for later logins. Only a portal created here gets
        // the ExitApp handler; one created by registration or the first-run wizard has only
        // LoggedOut.
        portal = new Portal();
        portal.LoggedOut += new Portal.LogoutEvent(portal_LoggedOut);
        portal.ExitApp += new Portal.ExitAppEvent(portal_ExitApp);
      }
      portal.Loggin(userrow);
      SetVisible = false;
      Loading = false;
    }

    private void portal_ExitApp()
    {
      // Dispatcher.Invoke runs this on the window's own thread, whatever thread raised ExitApp.
      this.Dispatcher.Invoke(new MethodInvoker(() =>
      {
        this.SetVisible = true;
        try
        {
          if (portal != null)
          {
            portal.Dispose();
            portal.Close();
            portal = null;
          }
        }
        catch
        {
          // already gone
        }
        try
        {
          this.Close();
        }
        catch
        {
          // already gone
        }
        // Shutdown runs even when disposing or closing failed, because those errors are swallowed
        // above.
        System.Windows.Application.Current.Shutdown();
      }));
    }
    private void portal_LoggedOut()
     {
      // Reloads the user list and restarts the first-run timer before the window reappears.
      prepareLogin();
      SetVisible = true;
    }
    private void processRegistration()
    {
      try
      {
        // The WaitRotator is disposed when the block ends, after RegisterWizard returns.
        using (WaitRotator help = new WaitRotator())
        {
          if (portal == null)
          {
            portal = new Portal();
            portal.LoggedOut += new Portal.LogoutEvent(portal_LoggedOut);
          }
          portal.RegisterWizard();
          SetVisible = false;
        }
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }
    private void timer_Tick(object sender, EventArgs e)
    {
      System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
      // Disabled and disposed before any work, so each timer ticks only once.
      timer.Enabled = false;
      timer.Dispose();
      // show the Registry wizard on very first run
      firstRunLogin();
      // After the first tick firstStart is false. A later tick, started by prepareLogin after a
      // logout, then closes the window instead of showing the wizard when the first-run condition
      // holds.
      firstStart = false;      
    }

    private void firstRunLogin()
    {
      try
      {
        RegistryKey rkey = null;
        // Only whether the firstrun subkey exists under the registry_path setting matters, so the
        // key is closed at once. A missing registry_path setting throws and is logged.
        rkey = Registry.CurrentUser.OpenSubKey(ConfigurationSettings.AppSettings["registry_path"].ToString() + @"\firstrun");
        if (rkey != null)
          rkey.Close();
        // Example: on first start with no active users the wizard is shown. After a logout with
        // the firstrun key present, the portal is disposed and this window closes.
        if ((rkey != null)||(this.nousers))
        {
          if (!firstStart)
          {
            if (portal != null)
            {
              portal.Dispose();
              portal.Close();
              portal = null;
            }
            this.Close();
            return;
          }
          using (WaitRotator help = new WaitRotator())
          {
            // The label sits on top of gridLogin at z-index 99 until FirstRunWizard returns.
            System.Windows.Controls.Label lMsg = new System.Windows.Controls.Label();
            lMsg.Width = 320;
            lMsg.Height = 130;
            lMsg.Margin = new System.Windows.Thickness(8, 135, 8, 8);
            lMsg.Background = System.Windows.Media.Brushes.Gray;
            lMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            lMsg.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            lMsg.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            lMsg.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            lMsg.Content = "Loading Wizard, Please Wait...";
            lMsg.Visibility = System.Windows.Visibility.Visible;
            lMsg.FontSize = 20;
            gridLogin.Children.Add(lMsg);
            System.Windows.Controls.Panel.SetZIndex(lMsg, 99);
            this.InvalidateVisual();

            if (portal == null)
            {
              portal = new Portal();
              portal.LoggedOut += new Portal.LogoutEvent(portal_LoggedOut);
            }

            // show the wizard
            portal.FirstRunWizard();
            gridLogin.Children.Remove(lMsg);

            SetVisible = false;
          }
        }
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }

    #region Property definitions
    string Warning
    {
      set
      {
        // Any non-empty text shows both the label and the warning image; an empty string hides
        // both.
        Visibility warning = Visibility.Hidden;
        if (value != "")
          warning = Visibility.Visible;
        labelWarning.Content = value;
        labelWarning.Visibility = warning;
        imageWarning.Visibility = warning;
      }
    }
    bool Loading
    {
      get
      {
        // Read back from gridConnecting's visibility, so the value always matches what is shown.
        if (gridConnecting.Visibility != System.Windows.Visibility.Visible)
          return false;
        return true;
      }
      set
      {
        gridConnecting.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
      }
    }

    bool SetVisible
    {
      get
      {
        return this.IsVisible;
      }
      set
      {
        // Showing resumes the rotation storyboard and hiding pauses it, so it runs only while the
        // window is visible. Hiding also clears any warning.
        if (value)
        {
          this.Visibility = Visibility.Visible;
          this.Show();
          this.Focus();
          storyBoardRotate.Storyboard.Resume(this);
        }
        else
        {
          this.Hide();
          this.Visibility = Visibility.Hidden;
          storyBoardRotate.Storyboard.Pause(this);
          Warning = "";
        }
      }
    }
    #endregion

    Login.VerifyPswd verifyPassword(string asciPswd)
    {
      // Changes only on a verified password; ChangePassword is never returned.
      VerifyPswd matchStatus = VerifyPswd.NegativeMatch;
      if (Passwords.VerifyPassword(passwordBoxPswd.Password, asciPswd))
      {
        matchStatus = VerifyPswd.PositiveMatch;
      }
      // allow the user to reset their password if in emergency recovery mode.
      // The recovery code is built from the lower case UserName followed by today's
      // short date with all slashes removed, run thru an HMAC-SHA256 keyed with this installation's
      // recovery_key setting; 12 characters starting at offset 3 of its hex form the code.
      // Without a recovery_key no code is accepted.
      string recoveryKey = ConfigurationSettings.AppSettings["recovery_key"];
      // A matching recovery code leaves matchStatus unchanged, so processLogin still shows the
      // incorrect-password warning while the edit dialog opens.
      if (recoveryMode && matchStatus != VerifyPswd.PositiveMatch && !String.IsNullOrEmpty(recoveryKey))
      {
        string recoveryCode;
        using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(recoveryKey)))
        {
          // The 32-byte hash gives 64 hex characters, so Substring(3, 12) always fits. The date
          // part follows the current culture's short date format, so the code differs per day and
          // per regional setting.
          recoveryCode = Bytes2Hex(hmac.ComputeHash(Encoding.UTF8.GetBytes(userrow.UserName.ToLower() + DateTime.Now.ToShortDateString().Replace(@"/", "")))).Substring(3, 12);
        }
        if (passwordBoxPswd.Password == recoveryCode)
        {
          // yes, recover the password by showing the EDIT user dialog
          recoverPassword();
        }
      }
      return matchStatus;
    }

    private string Bytes2Hex(byte[] result)
    {
      // Writes two upper-case digits per byte; for example, bytes 0x0A and 0xFF give "0AFF".
      StringBuilder build = new StringBuilder();
      
      for (int i =0;i<result.Length;i++)
      {
        build.Append(result[i].ToString("X2")); // "X2" converts each byte to a hex string
      }

      return build.ToString();
    }

    /// <summary>
    /// Recover admin user password
    /// </summary>
    private void recoverPassword()
    {
      try
      {
        // give hints on password change
        MessageBoxEX.Show("Emergency password recovery has been started.  " +
          "You will be presented with a dialog to edit the user account, change the password and click 'Save'.  " +
          @"Log in using the new password to verify it changed successfully", "Change Password", MessageBoxButton.OK, MessageBoxImage.Warning);

        // populate a data table with just this user, for the user edit callout
        dsUsers.vwUsersDataTable dt = new dsUsers.vwUsersDataTable();
        // The extra IsAdmin column follows the vwUsers columns, so the copied ItemArray fills only
        // the original columns and IsAdmin is set below.
        dt.Columns.Add("IsAdmin", typeof(bool));
        // copy row to new dataset
        dt.Rows.Add(userrow.ItemArray);
        // determine if recovery user is an admin
        dsPermissions.PermissionDataTable pdt = new dsPermissions.PermissionDataTable();
        DataMgrSqliteCTV.Instance.DDM_FetchUserPermissions(userrow.UserID, pdt);
        // Any permission row at all marks the user as admin.
        if (pdt.Rows.Count > 0)
        {
          dt[0]["IsAdmin"] = true;
        }
        else
        {
          dt[0]["IsAdmin"] = false;
        }
        // Add selected row to edit recovered password
        UserEdit.UserTableChanged += recoveryDone;
        // The handler is attached before Show, so UserEdit_UserTableChanged sees the save and then
        // detaches itself.
        UserEdit.Show(dt[0], popUpEditUser);
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }

    /// <summary>
    /// Handle Ctrl-Alt-Shift-R
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // set recovery mode.  The next time the user enters a password incorrectly, a user edit dilaog will
      // appear with the Save button enabled.
      this.recoveryMode = true;
      // The green title text marks recovery mode until a successful login.
      textBlockVersion.Foreground = System.Windows.Media.Brushes.Green;
    }

    private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      // Always enabled, so the recovery command works whatever state the window is in.
      e.CanExecute = true;
    }

    /// <summary>
    /// Check for event when a user has been recovered
    /// </summary>
    private void UserEdit_UserTableChanged()
    {
      // remove the event
      UserEdit.UserTableChanged -= this.recoveryDone;
      // if the dialog (this one) is visible, then the edit dialog was called from us
      if (this.Visibility == Visibility.Visible)
        // re-prepare the login dialog
        prepareLogin();
      // other wise the edit dialog was called from the admin screen, exit stage left.
    }
  }
}
