using System.Windows.Interop;
namespace Telerik.JustTrace.AutoUpdates.NotificationControl
{
  using System.Windows;
	using System.ServiceModel;
using System.Windows.Threading;
	/// <summary>
	/// Visibility options for the <see cref="NotifyIcon"/>.
	/// </summary>
	public enum IconVisibility
	{
		/// <summary>
		/// Icon is always visible.
		/// </summary>
		AlwaysVisible,
		/// <summary>
		/// Icon is never visible.
		/// </summary>
		NeverVisible,
		/// <summary>
		/// Visibility depends on if a control is shown or not.
		/// </summary>
		 VisibiltyTiedToControl
	}

	///<Summary>
	///Manager for working with <see cref="NotifyIcon"/>s.
	///</Summary>
	public class NotifyIconManager
	{
	  /// <summary>
	  /// The static constructor creates the shared instance, so Current is never null before a
	  /// caller assigns it.
	  /// </summary>
	  static NotifyIconManager()
		{
			currentInstance = new NotifyIconManager();
    }
///<Summary>
///Protected constructor to prevent multiple instances.
///</Summary>
    protected NotifyIconManager()
    {
     
    }

    

  
	

    private static NotifyIconManager currentInstance;
///<Summary>
///Current instance of the NotifyIconManager.
///</Summary>
		public static NotifyIconManager Current
		{
			get 
			{
				return currentInstance;
			}
			// Any instance can replace the shared one, including null. Later reads of Current
			// return whatever was assigned last.
			set
			{
				currentInstance = value;
			}		
		}
	}
}
