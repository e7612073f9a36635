using System.ComponentModel;

namespace Telerik.JustTrace.AutoUpdates.New
{
  using System;
  using System.Windows;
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
