using System.ComponentModel;

namespace Telerik.JustTrace.AutoUpdates.New
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Threading;
  using System.Threading;
 
 

  /// <summary>
  /// Runs the update check on a thread pool thread. Started, Finished and property changes are
  /// raised on the dispatcher of whoever called CheckForUpdatesAsync.
  /// </summary>
  public class Updater : INotifyPropertyChanged
  {
    public static Updater Singleton = new Updater();

    private IUpdatesService updatesService;

    protected Updater()
    {
      this.updatesService = UpdatesServiceClientFactory.CreateNew();
    }

    public static Updater CreateNew()
    {
      return new Updater();
    }

    /// <summary>
    /// Runs Singleton's check for the check dialog: window is the dialog, checkControl the
    /// UpdateCheckInProgressControl in it. With versions found the dialog closes and the update
    /// window opens for them, owned by the dialog's owner; with none, and reportNoUpdates set, the
    /// dialog says so.
    /// </summary>
    public static void CheckForUpdatesAsync(Window window, ContentControl checkControl, bool discardLastCheck, bool reportNoUpdates)
    {
      EventHandler<EndCheckEventArgs> finished = null;
      finished = (sender, e) =>
        {
          Singleton.Finished -= finished;
          if (e.Versions != null && e.Versions.Length > 0)
          {
            var updateWindowHost = new UpdateWindowHost(e.Versions) { Owner = window.Owner };
            window.Close();
            updateWindowHost.Show();
          }
          else if (reportNoUpdates)
          {
            var control = (UpdateCheckInProgressControl)checkControl;
            control.TextMessage = "No updates are available.";
            control.ShowWaitingIndicator = false;
          }
        };
      Singleton.Finished += finished;
      Singleton.CheckForUpdatesAsync(discardLastCheck);
    }

    /// <summary>
    /// Each version's number, date and notes, newest first.
    /// </summary>
    public static FlowDocument GenerateReleaseNotesDocument(IEnumerable<Entities.ToolVersion> versions)
    {
      var document = new FlowDocument();
      foreach (var version in versions.OrderByDescending(x => x.Date))
      {
        document.Blocks.Add(new Paragraph(new Bold(new Run(version.Version + " (" + version.Date.ToShortDateString() + ")"))));
        document.Blocks.Add(new Paragraph(new Run(version.ReleaseNotes)));
      }
      return document;
    }

    /// <summary>
    /// The download of the given version for these credentials; null when the service refuses
    /// them.
    /// </summary>
    public VersionInfo GetLatestVersionInfo(UserCredentials credentials, string version, bool canAccessAmazon)
    {
      return this.updatesService.GetLatestVersionUrl(credentials, version, canAccessAmazon);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<BeginCheckEventArgs> Started;
    public event EventHandler<EndCheckEventArgs> Finished;

    private Dispatcher callerDispatcher;

    private object data;

    public object Data
    {
      get
      {
        return this.data;
      }
      private set
      {
        if (this.data != value)
        {
          this.data = value;
          this.NotifyPropertyChanged("Data");
        }
      }
    }

    private bool isWorking;

    public bool IsWorking
    {
      get
      {
        return this.isWorking;
      }

      private set
      {
        if (this.isWorking != value)
        {
          this.isWorking = value;
          this.NotifyPropertyChanged("IsWorking");
        }
      }
    }

    public bool CheckForUpdatesAsync(bool discardLastCheck)
    {
      if (this.IsWorking)
        // Work in progress
        return false;

      // All events are posted to this dispatcher. Call this from the UI thread so handlers run
      // there. CheckForUpdates needs this to be set before any handler is attached.
      this.callerDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
      // Set here as well as on the worker, so that a second call made before the worker starts
      // is refused.
      this.IsWorking = true;

      ThreadPool.QueueUserWorkItem((_) => CheckForUpdates(discardLastCheck));

      return true;
    }

    public bool CheckForUpdates(bool discardLastCheck)
    {
      OnStarted();

      this.IsWorking = true;

      // When discardLastCheck is false, the check compares against the last version found, so a
      // build that was already reported does not count as new. If nothing was found before, it
      // falls back to the current version.
      var checkWith = !discardLastCheck
                          ? (Configuration.Settings.LastFoundVersion ?? VersionChecker.CurrentVersion)
                          : VersionChecker.CurrentVersion;

      bool versionFound = false;
      try
      {
          versionFound = updatesService.CheckForLatestOrInternalVersion(checkWith, Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates);
      }
      catch
      {
          // Problem in internet connection or the service is down. We should silently handle the exception.
          versionFound = false;
      }

      Entities.ToolVersion[] data = null;
      if (versionFound) // Found a new version other than the one that was last found
      {
          try
          {
              // The list is requested relative to the current version, not checkWith, so it holds
              // every newer build and not only those after the last one found.
              data = updatesService.GetLatestOrInternalToolVersions(VersionChecker.CurrentVersion, Configuration.Settings.IncludeInternalBuildsWhenCheckForUpdates);
          }
          catch
          {
              // Problem in internet connection or the service is down. We should silently handle the exception.
          }
      }

      // Finished is always raised. Its data is null when no version was found or the service call
      // failed.
      this.IsWorking = false;
      OnFinished(data);
      return true;
    }

    private void OnStarted()
    {
      if (this.Started != null)
      {
        // BeginInvoke queues the handler and does not wait, so handlers run after the worker has
        // moved on.
        this.callerDispatcher.BeginInvoke(this.Started, this, new BeginCheckEventArgs());
      }
    }

    private void OnFinished(Entities.ToolVersion[] data)
    {
      if (this.Finished != null)
      {
        this.callerDispatcher.BeginInvoke(this.Finished, this, new EndCheckEventArgs(data));
      }
    }

    private void NotifyPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.callerDispatcher.BeginInvoke(this.PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }

public class BeginCheckEventArgs : EventArgs
  {
    public BeginCheckEventArgs()
    {
      
    }
  }

  public class EndCheckEventArgs : EventArgs
  {
    /// <summary>
    /// Null when no newer version was found or the service could not be reached.
    /// </summary>
    public readonly Entities.ToolVersion[] Versions;

    public EndCheckEventArgs(Entities.ToolVersion[] versions)
    {
      Versions = versions;
    }   
  }
}
