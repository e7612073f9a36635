/*
 * A user control that runs the update download. It checks the entered credentials, asks the
 * Updater for download information, and lets the user choose a target file. It then downloads that
 * file with a WebClient that can carry an authentication cookie. An intro storyboard plays first;
 * its Completed handler starts the deferred download. The finish storyboard plays when the
 * transfer ends. Continue opens the downloaded file through the shell, while Discard or Cancel
 * stop any transfer and close the host.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.ComponentModel;
using Telerik.JustTrace.AutoUpdates.New;
namespace Telerik.JustTrace.AutoUpdates
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : UserControl
    {
        /// <summary>
        /// One client is used for every download of this control, and it keeps the cookie container
        /// set by OnDownload.
        /// </summary>
        private CookieAuthenticationWebClient client;

        /// <summary>
        /// WebClient does not expose cookies, so this subclass attaches its container to every HTTP
        /// request it creates. For other request types the container is ignored.
        /// </summary>
        private class CookieAuthenticationWebClient : WebClient
        {
            public CookieContainer CookieContainer { get; set; }
            /// <summary>
            /// When CookieContainer is null, HTTP requests get a null container, that is, no cookie
            /// handling.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                if (request is HttpWebRequest)
                {
                    (request as HttpWebRequest).CookieContainer = this.CookieContainer;
                }
                return request;
            }
        }

        public string Title
        {
            get
            {
                return "New JustTrace version available!";
            }
        }

        /// <summary>
        /// Loads the embedded image again on every read. The stream is disposed once the converter
        /// has built the ImageSource.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                using (System.IO.Stream stream = Icons.JustTraceIcons.LoadAsStream("update_icon.png", typeof(UpdateWindow).Assembly))
                {
                    var converter = new ImageSourceConverter();
                    return (ImageSource)converter.ConvertFrom(stream);
                }
            }
        }

        public static readonly DependencyProperty LoginViewModelProperty = DependencyProperty.Register("LoginViewModel", typeof(TelerikLoginViewModel), typeof(UpdateWindow), new UIPropertyMetadata(null));

        public TelerikLoginViewModel LoginViewModel
        {
            get { return (TelerikLoginViewModel)GetValue(LoginViewModelProperty); }
            internal set { SetValue(LoginViewModelProperty, value); }
        }

        public static readonly DependencyProperty ReleaseNotesProperty = DependencyProperty.Register("ReleaseNotes", typeof(FlowDocument), typeof(UpdateWindow), new UIPropertyMetadata(null));

        public FlowDocument ReleaseNotes
        {
            get { return (FlowDocument)GetValue(ReleaseNotesProperty); }
            set { SetValue(ReleaseNotesProperty, value); }
        }

        public static readonly DependencyProperty IncludeInternalBuildsWhenUpdateProperty = DependencyProperty.Register("IncludeInternalBuildsWhenUpdate", typeof(bool), typeof(UpdateWindow), new UIPropertyMetadata(false));

        public bool IncludeInternalBuildsWhenUpdate
        {
            get { return (bool)GetValue(IncludeInternalBuildsWhenUpdateProperty); }
            set { SetValue(IncludeInternalBuildsWhenUpdateProperty, value); }
        }

        /// <summary>
        /// Holds the deferred download call built by StartDownload. It is invoked when the intro
        /// storyboard completes, so it must be assigned before that event fires.
        /// </summary>
        private Action startDownloading;

        private Storyboard startDownloadProgressStoryBoard;
        private Storyboard downloadFinishedStoryBoard;

        /// <summary>
        /// It stays null unless a download was started and has not failed or been cancelled.
        /// OnContinue uses that null check to decide whether to launch anything.
        /// </summary>
        private string DownloadedFileName;

        public string LatestVersion { get; set; }
        public Updater Updater { get; set; }

        public UpdateWindow()
        {
            InitializeComponent();
            this.client = new CookieAuthenticationWebClient();
            // Both storyboards are looked up by key in the control's resources, and construction
            // fails if either key is missing.
            this.startDownloadProgressStoryBoard = (Storyboard)this.FindResource("StartDownloadProcess");
            this.downloadFinishedStoryBoard = (Storyboard)this.FindResource("DownloadFinished");
            this.startDownloadProgressStoryBoard.Completed += new EventHandler(startDownloadProgressStoryBoard_Completed);
            // Binding paths in the markup resolve against this control's own properties.
            this.DataContext = this;
        }

        private void startDownloadProgressStoryBoard_Completed(object sender, EventArgs e)
        {
            this.startDownloading();
        }

        private UserCredentials CreateUserCredentials()
        {
            var loginViewModelCredentials = this.LoginViewModel.GetUserCredentials();
            var credentials = new UserCredentials
            {
                Password = loginViewModelCredentials.Password,
                SenderMail = loginViewModelCredentials.SenderMail,
                UserKey = loginViewModelCredentials.UserKey,
                UserTelerikAccount = loginViewModelCredentials.UserTelerikAccount
            };
            return credentials;
        }

        /// <summary>
        /// Probes Amazon reachability with one synchronous GET. Only a WebException is treated as
        /// unreachable. Any other exception escapes to OnDownload's catch-all, which leaves the
        /// result null.
        /// </summary>
        private static bool CanAccessAmazon()
        {
            var webRequest = WebRequest.Create("http://updates-bucket.s3.example/amazonDotTest.gif");
            try
            {
                var webResponse = webRequest.GetResponse();
                if (webResponse != null)
                {
                    webResponse.Close();
                    return true;
                }
            }
            catch (WebException) { }
            return false;
        }

        /// <summary>
        /// Order matters: validate input, fetch the VersionInfo, then ask for a path. The cookie is
        /// installed before StartDownload, so the request made later carries it.
        /// </summary>
        private void OnDownload(object sender, RoutedEventArgs e)
        {
            if (!this.LoginViewModel.VerifyUserCredentials())
            {
                Reporting.Message(Window.GetWindow(this), "Updater error", "Invalid e-mail entered", "You have entered incorrect email address. Please enter correct email address.",
                    ReportIcons.Info);
                return;
            }

            VersionInfo result = null;

            try
            {
                UserCredentials userCredentials = CreateUserCredentials();
                bool canAccessAmazon = CanAccessAmazon();

                result = this.Updater.GetLatestVersionInfo(userCredentials, this.LatestVersion, canAccessAmazon);
            }
            catch { }

            if (result == null)
            {
                Reporting.Message(Window.GetWindow(this), "Updater error", "Error logging in", "You have entered wrong Telerik credentials or the service is currently not available.",
                    ReportIcons.Info);
                return;
            }
            using (System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog())
            {

                saveDialog.AutoUpgradeEnabled = true;
                saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                saveDialog.FileName = "JustTrace.msi";
                saveDialog.Filter = "All files (*.*)|*.*";
                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Without a cookie, the client keeps whatever container it had before, or null
                    // on the first download.
                    if (result.AuthenticationCookie != null)
                    {
                        CookieContainer cookieContainer = new CookieContainer();
                        cookieContainer.Add(result.AuthenticationCookie);
                        this.client.CookieContainer = cookieContainer;
                    }

                    StartDownload(saveDialog.FileName, result.DownloadUrl);

                    // It is assigned after StartDownload, but the transfer only begins when the
                    // storyboard completes. A completion handler that clears the name therefore
                    // runs after this assignment.
                    this.DownloadedFileName = saveDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Only plays the intro animation and prepares the transfer; the actual DownloadFileAsync
        /// runs from the storyboard's Completed handler. Begin does not wait for the animation, so
        /// startDownloading is assigned before Completed can fire. Handlers are added on each call.
        /// </summary>
        private void StartDownload(string fileName, string url)
        {
            this.client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            this.client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            this.startDownloadProgressStoryBoard.Begin();
            this.startDownloading = () =>
            {
                this.client.DownloadFileAsync(new Uri(url), fileName);
            };
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage is an int from 0 to 100, shown directly on the progress bar.
            this.downloadProgress.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// The finish animation plays in every case. Cancellation or an error clears
        /// DownloadedFileName, so Continue then just closes the window without opening a partial
        /// file.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.downloadFinishedStoryBoard.Begin();
            if (e.Cancelled || e.Error != null)
            {
                this.DownloadedFileName = null;
            }
        }

        /// <summary>
        /// Cancels a running transfer, then closes the containing Window directly instead of going
        /// through CloseRequest.
        /// </summary>
        private void OnDiscard(object sender, RoutedEventArgs e)
        {
            if (this.client.IsBusy)
            {
                this.client.CancelAsync();
            }
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Opening the file with UseShellExecute and the "open" verb hands it to whatever program
        /// the shell associates with it, for example an installer for an .msi file.
        /// </summary>
        private void OnContinue(object sender, RoutedEventArgs e)
        {
            if (this.DownloadedFileName != null)
            {
                using (Process process = new Process())
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        FileName = this.DownloadedFileName,
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    process.StartInfo = processStartInfo;
                    process.Start();
                }
            }
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Unlike OnDiscard, this closes through CloseRequest, so the host decides how to close.
        /// </summary>
        private void OnCancelDownload(object sender, RoutedEventArgs e)
        {
            if (this.client.IsBusy)
            {
                this.client.CancelAsync();
            }
            this.Close();
        }

        /// <summary>
        /// Starting with an empty delegate means Close() can invoke closeRequest without a null
        /// check, even with no subscribers. External code cannot remove this initial handler.
        /// </summary>
        private EventHandler closeRequest = (e, s) => { };
        public event EventHandler CloseRequest
        {
            add { closeRequest += value; }
            remove { closeRequest -= value; }
        }

        public void Close()
        {
            closeRequest(this, EventArgs.Empty);
        }

        public bool TrySetFocus()
        {
            return Focus();
        }
    }
}
