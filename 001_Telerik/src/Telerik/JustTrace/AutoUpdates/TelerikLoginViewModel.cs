/*
 * Holds the email, password and account choice for a login form, and reads their first values
 * lazily from Configuration.Settings. AllowService is recomputed on every email or password change
 * and is true only when both are non-empty. ShowPasswordPanel comes from the account choice and
 * the stored key. Setters write back to the settings without saving; SaveOptions persists them.
 * PropertyChanged is raised synchronously on the calling thread.
 */
namespace Telerik.JustTrace.AutoUpdates
{
  using System.Security.Principal;
  using System.DirectoryServices;
  using System.Windows;
  using System.ComponentModel;
  using System.Text.RegularExpressions;

  public class TelerikLoginViewModel : INotifyPropertyChanged
  {
    #region Public constructors

    public TelerikLoginViewModel()
    {

    }

    #endregion Public constructors

    #region ViewModel properties

    private string userEmail;

    /// <summary>
    /// Gets/ sets the user email.
    /// </summary>
    public string UserEmail
    {
      // The first read uses the stored email if one was flagged as set. Otherwise it queries
      // Active Directory and stores and saves the result, even an empty one. This sets
      // ReportingEmailSet, so later instances skip the lookup.
      get
      {
        if (this.userEmail == null)
        {
          if (Configuration.Settings.ReportingEmailSet)
          {
            this.userEmail = Configuration.Settings.ReportingEmail;
          }
          else
          {
            this.userEmail = this.GetUserEmailFromActiveDirectory();
            this.ChangeEmailInSettings(this.userEmail);
            Configuration.Settings.Save();
          }
        }

        return this.userEmail;
      }

      // The new value is already in the field when UpdatedAllowedService runs, so AllowService
      // reflects it.
      set
      {
        if (this.userEmail != value)
        {
          this.userEmail = value;
          this.UpdatedAllowedService();
          this.ChangeEmailInSettings(value);
          this.OnPropertyChanged("UserEmail");
        }
      }
    }

    private string password;

    /// <summary>
    /// Gets/ sets the user account password
    /// </summary>
    public string Password
    {
      get
      {
        return this.password;
      }

      set
      {
        if (this.password != value)
        {
          this.password = value;
          this.UpdatedAllowedService();
          this.OnPropertyChanged("Password");
        }
      }
    }

    #region Logic methods

    public void UpdatedAllowedService(string userMail, string password)
    {
      this.AllowService = !string.IsNullOrEmpty(userMail) && !string.IsNullOrEmpty(password);
    }

    /// <summary>
    /// Reads the UserEmail getter, so the first call can trigger the directory lookup and a
    /// settings save.
    /// </summary>
    public void UpdatedAllowedService()
    {
      this.UpdatedAllowedService(this.UserEmail, this.Password);
    }

    #endregion Logic methods

    private bool? useTelerikAccount;

    /// <summary>
    /// Gets or sets whether we should use the user account
    /// </summary>
    public bool UseTelerikAccount
    {
      get
      {
        if (this.useTelerikAccount == null)
        {
          this.useTelerikAccount = Configuration.Settings.ReportingUseTelerikAccount;
        }
        return this.useTelerikAccount.Value;
      }

      // The password panel follows the account choice only while the account option is shown.
      set
      {
        if (this.useTelerikAccount != value)
        {
          this.useTelerikAccount = value;
          if (this.ShowUseTelerikAccount)
          {
            this.ShowPasswordPanel = value;
          }
          Configuration.Settings.ReportingUseTelerikAccount = value;
          this.OnPropertyChanged("UseTelerikAccount");
        }
      }
    }


    private bool showUseTelerikAccount = true;

    /// <summary>
    /// Gets or sets whether we should show the use account option.
    /// </summary>
    public bool ShowUseTelerikAccount
    {
      get
      {
        return showUseTelerikAccount;
      }
      set
      {
        if (this.showUseTelerikAccount != value)
        {
          showUseTelerikAccount = value;
          this.OnPropertyChanged("ShowUseTelerikAccount");
        }
      }
    }

    private bool? allowService;
    /// <summary>
    /// gets/ sets whether to allow connecting to the data collection service
    /// </summary>
    public bool AllowService
    {
      // If nothing has set it yet, it defaults to true whenever no password panel is needed.
      get
      {
        if (this.allowService == null)
        {
          this.allowService = !this.ShowPasswordPanel;
        }
        return this.allowService.Value;
      }
      set
      {
        if (this.allowService != value)
        {
          this.allowService = value;
          this.OnPropertyChanged("AllowService");
        }
      }
    }

    private bool? showPasswordPanel;
    /// <summary>
    /// gets/ sets whether to show the password panel or skip it
    /// </summary>
    public bool ShowPasswordPanel
    {
      // The first read chains through UseTelerikAccount and HasValidTelerikKey. For example, using
      // an account with no stored key gives true.
      get
      {
        if (this.showPasswordPanel == null)
        {
          this.showPasswordPanel = this.UseTelerikAccount && !this.HasValidTelerikKey();
        }
        return this.showPasswordPanel.Value;
      }
      set
      {
        if (this.showPasswordPanel != value)
        {
          this.showPasswordPanel = value;
          this.OnPropertyChanged("ShowPasswordPanel");
        }
      }
    }

    #endregion ViewModel properties

    #region Public Methods

    /// <summary>
    /// Creates an UserCredentials based on the current ViewModel properties.
    /// </summary>
    /// <returns>Newly created UserCredentials.</returns>
    public UserCredentials GetUserCredentials()
    {
      return new UserCredentials()
      {
        SenderMail = this.UserEmail,
        Password = this.Password,
        UserTelerikAccount = this.UseTelerikAccount,
        UserKey = Configuration.Settings.ReportingTelerikKey
      };
    }

    public void SaveOptions()
    {
      Configuration.Settings.Save();
    }

    /// <summary>
    /// An empty or null key is ignored; any other key is stored and saved at once.
    /// </summary>
    public void SaveTelerikKey(string telerikKey)
    {
      if (!string.IsNullOrEmpty(telerikKey))
      {
        Configuration.Settings.ReportingTelerikKey = telerikKey;
        Configuration.Settings.Save();
      }
    }


    /// <summary>
    /// Changes the current UserEmail value and in the stored options
    /// </summary>
    /// <param name="userEmail"></param>
    private void ChangeEmailInSettings(string userEmail)
    {
      Configuration.Settings.ReportingEmail = userEmail;
      Configuration.Settings.ReportingEmailSet = true;
    }

    /// <summary>
    /// Get the user email from the Active Directory.
    /// </summary>
    /// <returns>The user email from the Active Directory</returns>
    private string GetUserEmailFromActiveDirectory()
    {
      // Looks up the current Windows user's SID over LDAP and reads the "mail" attribute. Any
      // failure, such as no directory or no mail value, gives an empty string.
      string strEmailAdr;
      try
      {
        WindowsIdentity _currentIdentity = WindowsIdentity.GetCurrent();
        SecurityIdentifier sid = _currentIdentity.User;
        string sSID = string.Format("LDAP://<SID={0}>", sid);

        using (DirectoryEntry entry = new DirectoryEntry(sSID, null, null, AuthenticationTypes.Secure))
        {
          strEmailAdr = entry.Properties["mail"].Value.ToString();
        }
      }
      catch
      {
        strEmailAdr = string.Empty;
      }

      return strEmailAdr;
    }

    /// <summary>
    /// Verify the given email address.
    /// </summary>
    /// <returns>Whether the given email is valid</returns>
    public bool VerifyUserCredentials()
    {
      if (string.IsNullOrEmpty(this.UserEmail))
      {
        return false;
      }
      
      string paternEmail = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
      Regex regexEmail = new Regex(paternEmail);

      if (regexEmail.IsMatch(this.UserEmail))
      {
        return true;
      }
      return false;
    }

    private bool HasValidTelerikKey()
    {
      if (string.IsNullOrEmpty(Configuration.Settings.ReportingTelerikKey))
      {
        return false;
      }

      // This literal key is treated the same as a missing one, so the password panel is shown.
      if (Configuration.Settings.ReportingTelerikKey == "ThisIsTempKey")
      {
        return false;
      }

      return true;
    }

    #endregion Public Methods

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
