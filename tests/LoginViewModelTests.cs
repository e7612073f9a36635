/*
 * Tests of TelerikLoginViewModel's rules for the e-mail, password, account key and password panel,
 * all driven through the shared Configuration.Settings. NewViewModel stores an e-mail and marks it
 * as set before constructing, so each view model starts from known values. Tests that depend on
 * the account flag or the key set those before calling it. The last test checks that Save and
 * Reload round-trip user-scoped settings.
 */
using Telerik.JustTrace;
using Telerik.JustTrace.AutoUpdates;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One class, so these tests never run in parallel: they share Configuration.Settings. Each
    /// sets the settings it reads first.
    /// </summary>
    public class LoginViewModelTests
    {
        /// <summary>
        /// With ReportingEmailSet true, the constructor takes UserEmail from the stored address.
        /// </summary>
        static TelerikLoginViewModel NewViewModel(string storedEmail)
        {
            Configuration.Settings.ReportingEmailSet = true;
            Configuration.Settings.ReportingEmail = storedEmail;
            return new TelerikLoginViewModel();
        }

        [Fact]
        public void EmailIsReadFromSettingsOnceSet()
        {
            Assert.Equal("stored@example.com", NewViewModel("stored@example.com").UserEmail);
        }

        [Fact]
        public void ServiceIsAllowedWithEmailAndPassword()
        {
            // With no usable key, AllowService needs both a non-empty e-mail and a non-empty
            // password, and clearing either one turns it off.
            var viewModel = NewViewModel(string.Empty);
            viewModel.Password = "secret";
            Assert.False(viewModel.AllowService);
            viewModel.UserEmail = "jane.doe@example.com";
            Assert.True(viewModel.AllowService);
            viewModel.Password = string.Empty;
            Assert.False(viewModel.AllowService);
        }

        [Fact]
        public void PasswordPanelStartsOpenWithoutUsableKey()
        {
            // With the account option on, both a null key and "ThisIsTempKey" count as having no
            // usable key, so the panel opens. Any other key closes the panel and allows service
            // even with an empty e-mail.
            Configuration.Settings.ReportingUseTelerikAccount = true;
            Configuration.Settings.ReportingTelerikKey = null;
            Assert.True(NewViewModel(string.Empty).ShowPasswordPanel);
            Configuration.Settings.ReportingTelerikKey = "ThisIsTempKey";
            Assert.True(NewViewModel(string.Empty).ShowPasswordPanel);
            Configuration.Settings.ReportingTelerikKey = "4F2A-91C3";
            Assert.False(NewViewModel(string.Empty).ShowPasswordPanel);
            Assert.True(NewViewModel(string.Empty).AllowService);

            // With the option off, the panel stays closed even when there is no key.
            Configuration.Settings.ReportingUseTelerikAccount = false;
            Configuration.Settings.ReportingTelerikKey = null;
            Assert.False(NewViewModel(string.Empty).ShowPasswordPanel);
        }

        [Fact]
        public void PasswordPanelFollowsAccountOnlyWhileOptionShown()
        {
            Configuration.Settings.ReportingUseTelerikAccount = false;
            var viewModel = NewViewModel(string.Empty);
            viewModel.UseTelerikAccount = true;
            Assert.True(viewModel.ShowPasswordPanel);
            viewModel.UseTelerikAccount = false;
            Assert.False(viewModel.ShowPasswordPanel);

            // Once the option is hidden, the panel no longer follows UseTelerikAccount, yet the
            // setter still writes the setting.
            viewModel.ShowUseTelerikAccount = false;
            viewModel.UseTelerikAccount = true;
            Assert.False(viewModel.ShowPasswordPanel);
            Assert.True(Configuration.Settings.ReportingUseTelerikAccount);
        }

        [Fact]
        public void EmptyTelerikKeyKeepsTheStoredOne()
        {
            var viewModel = NewViewModel(string.Empty);
            // An empty key passed to SaveTelerikKey leaves the stored key in place.
            viewModel.SaveTelerikKey("4F2A-91C3");
            viewModel.SaveTelerikKey(string.Empty);
            Assert.Equal("4F2A-91C3", Configuration.Settings.ReportingTelerikKey);
        }

        [Fact]
        public void VerifiesEmailAddress()
        {
            // VerifyUserCredentials checks the address's form, so an address without a domain
            // fails, and so does an empty one.
            var viewModel = NewViewModel("jane.doe@example.com");
            Assert.True(viewModel.VerifyUserCredentials());
            viewModel.UserEmail = "jane.doe@";
            Assert.False(viewModel.VerifyUserCredentials());
            viewModel.UserEmail = string.Empty;
            Assert.False(viewModel.VerifyUserCredentials());
        }

        [Fact]
        public void SavedSettingsSurviveReload()
        {
            // Save writes these values to the user's configuration file. Reload then discards the
            // unsaved assignments that follow and reads the saved values back.
            Configuration.Settings.LastFoundVersion = "1.1.0.0";
            Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates = true;
            Configuration.Settings.Save();
            Configuration.Settings.LastFoundVersion = "9.9.9.9";
            Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates = false;

            Configuration.Settings.Reload();

            Assert.Equal("1.1.0.0", Configuration.Settings.LastFoundVersion);
            Assert.True(Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates);
        }
    }
}
