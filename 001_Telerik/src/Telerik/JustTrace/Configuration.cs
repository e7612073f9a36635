namespace Telerik.JustTrace
{
  using System.Configuration;

  /// <summary>
  /// The host program's settings.
  /// </summary>
  public static class Configuration
  {
    private static readonly UserSettings settings = (UserSettings)SettingsBase.Synchronized(new UserSettings());

    public static UserSettings Settings
    {
      get
      {
        return settings;
      }
    }
  }

  /// <summary>
  /// User-scoped settings: Save writes them to the user's configuration file, so they survive a
  /// restart. Changes that are not saved are lost.
  /// </summary>
  public sealed class UserSettings : ApplicationSettingsBase
  {
    /// <summary>
    /// The newest version that the update window has shown; null until one has been shown.
    /// </summary>
    [UserScopedSetting]
    public string LastFoundVersion
    {
      get { return (string)this["LastFoundVersion"]; }
      set { this["LastFoundVersion"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IncludeInternalBuildsWhenCheckForUpdates
    {
      get { return (bool)this["IncludeInternalBuildsWhenCheckForUpdates"]; }
      set { this["IncludeInternalBuildsWhenCheckForUpdates"] = value; }
    }

    [UserScopedSetting]
    public string ReportingEmail
    {
      get { return (string)this["ReportingEmail"]; }
      set { this["ReportingEmail"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool ReportingEmailSet
    {
      get { return (bool)this["ReportingEmailSet"]; }
      set { this["ReportingEmailSet"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool ReportingUseTelerikAccount
    {
      get { return (bool)this["ReportingUseTelerikAccount"]; }
      set { this["ReportingUseTelerikAccount"] = value; }
    }

    [UserScopedSetting]
    public string ReportingTelerikKey
    {
      get { return (string)this["ReportingTelerikKey"]; }
      set { this["ReportingTelerikKey"] = value; }
    }
  }
}
