/*
 * Hosts an UpdateWindow control in a top-level window. It feeds the control the login model, the
 * release notes, the internal-builds preference, an Updater and the newest version. It closes
 * itself when the control asks. On close it writes the user's choices back to the saved settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Telerik.JustTrace.AutoUpdates.New
{
    /// <summary>
    /// Interaction logic for UpdateWindowHost.xaml
    /// </summary>
    public partial class UpdateWindowHost : Window
    {
        /// <summary>
        /// Kept so that OnClosed can pick the newest version again after the window shuts.
        /// </summary>
        private IEnumerable<Entities.ToolVersion> versions;
        public UpdateWindowHost(IEnumerable<Entities.ToolVersion> versions)
        {
            this.versions = versions;
            InitializeComponent();
            // The Telerik-account option is hidden, so the password panel's visibility simply
            // follows UseTelerikAccount's current value.
            var loginViewModel = new TelerikLoginViewModel();
            loginViewModel.ShowUseTelerikAccount = false;
            loginViewModel.ShowPasswordPanel = !loginViewModel.UseTelerikAccount;
            updateWindow.LoginViewModel = loginViewModel;
            updateWindow.ReleaseNotes = Updater.GenerateReleaseNotesDocument(versions);
            updateWindow.IncludeInternalBuildsWhenUpdate = Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates;

            // Picks the entry with the latest Date. Ties keep input order, because
            // OrderByDescending is stable. The sequence must hold at least one entry:
            // FirstOrDefault would otherwise give null, and reading Version on the next line would
            // throw.
            Entities.ToolVersion toolToInstall = versions.OrderByDescending(x => x.Date).FirstOrDefault();
            this.updateWindow.Updater = Updater.CreateNew();
            this.updateWindow.LatestVersion = toolToInstall.Version;
            // Routes the control's Close() back to this window, since the control cannot close its
            // host itself.
            this.updateWindow.CloseRequest += (sender, e) => this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates = updateWindow.IncludeInternalBuildsWhenUpdate;
            // Repeats the constructor's latest-by-Date selection, so LastFoundVersion matches the
            // version the window offered.
            Entities.ToolVersion toolToInstall = versions.OrderByDescending(x => x.Date).FirstOrDefault();
            Configuration.Settings.LastFoundVersion = toolToInstall.Version;
            // Saves only after both settings are assigned, so the two values persist together.
            Configuration.Settings.Save();
        }
    }
}
