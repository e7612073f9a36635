/*
 * Shows a waiting indicator and a message while an update check runs, and starts that check once
 * the control is loaded. When Loaded fires, the handler sets the host window's icon from an
 * embedded image and then runs ExecuteOnLoad. By default that action hands the window, and the
 * ContentControl nested in the window's content, to Updater.CheckForUpdatesAsync. The Continue and
 * Cancel handlers both raise the bubbling Closing event, so closing the host is left to an
 * ancestor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.JustTrace.Icons;
using Telerik.JustTrace.AutoUpdates.New;

namespace Telerik.JustTrace.AutoUpdates
{
	/// <summary>
	/// Interaction logic for CheckInProgressControl.xaml
	/// </summary>
	public partial class UpdateCheckInProgressControl : UserControl
	{
		public bool ShowWaitingIndicator
		{
			get { return (bool)GetValue(ShowWaitingIndicatorProperty); }
			set { SetValue(ShowWaitingIndicatorProperty, value); }
		}

		/// <summary>
		/// Defaults to true, so the indicator is visible until a check reports that nothing was
		/// found.
		/// </summary>
		public static readonly DependencyProperty ShowWaitingIndicatorProperty =
				DependencyProperty.Register("ShowWaitingIndicator", typeof(bool), typeof(UpdateCheckInProgressControl), new UIPropertyMetadata(true));


		public string TextMessage
		{
			get { return (string)GetValue(TextMessageProperty); }
			set { SetValue(TextMessageProperty, value); }
		}

    /// <summary>
    /// The default message stays until the check fails here or the updater reports no updates.
    /// </summary>
    public static readonly DependencyProperty TextMessageProperty =
            DependencyProperty.Register("TextMessage", typeof(string), typeof(UpdateCheckInProgressControl), new UIPropertyMetadata("Checking for updates ..."));


		/// <summary>
		/// Raised when the control should be closed.
		/// </summary>
		public event RoutedEventHandler Closing
		{
			// Handlers go into the element's routed-event store, so ancestors can also catch
			// Closing as it bubbles.
			add { AddHandler(ClosingEvent, value); }
			remove { RemoveHandler(ClosingEvent, value); }
		}

		/// <summary>
		/// Raised when the control should be closed.
		/// </summary>
		public static readonly RoutedEvent ClosingEvent = EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpdateCheckInProgressControl));


		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateCheckInProgressControl"/> class.
		/// </summary>
		public UpdateCheckInProgressControl()
		{
			InitializeComponent();

		  // Updater's finish handler casts checkControl to UpdateCheckInProgressControl, so the
		  // window's content must wrap this control in a ContentControl. A missing window or a
		  // non-ContentControl content makes a null dereference, which the catch turns into the
		  // "no updates" message.
		  this.ExecuteOnLoad = () =>
		      {
		        try
		        {
		          var window = Window.GetWindow(this);
		          var checkControl = ((window.Content as ContentControl).Content as ContentControl);
		          Updater.CheckForUpdatesAsync(window, checkControl, true, true);
		        }
		        catch (Exception)
		        {
		          this.TextMessage = "No updates are available.";
		          this.ShowWaitingIndicator = false;
		        }
		      };

			// Lets the XAML bind directly to TextMessage and ShowWaitingIndicator on this
			// instance.
			this.DataContext = this;

			this.Loaded += new RoutedEventHandler(UpdateCheckingWaitDialog_Loaded);
			ShowWaitingIndicator = true;
		}

		#region Public methods

		/// <summary>
		/// Handles the click event for the continue button.
		/// </summary>
		public void OnContinue(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ClosingEvent));
		}

		/// <summary>
		/// Handles the click event for the cancel button.
		/// </summary>
		public void OnCancel(object sender, RoutedEventArgs e)
		{
			// Cancel raises the same event as Continue, so the two buttons behave the same.
			RaiseEvent(new RoutedEventArgs(ClosingEvent));
		}
		#endregion Public methods

		#region Private methods
		void UpdateCheckingWaitDialog_Loaded(object sender, RoutedEventArgs e)
		{
			using (var iconStream = JustTraceIcons.LoadAsStream("check-for-updates-dark.png", typeof (JustTraceIcons).Assembly))
        {
          var converter = new ImageSourceConverter();
          var icon = (ImageSource)converter.ConvertFrom(iconStream);
          var window = Window.GetWindow(this);
          window.Icon = icon;
        }

			// Callers may replace or clear ExecuteOnLoad before Loaded fires; a null action skips
			// the check.
			if (ExecuteOnLoad != null)
				ExecuteOnLoad();
		}

		public Action ExecuteOnLoad { get; set;}
		#endregion Private methods
	}
}
