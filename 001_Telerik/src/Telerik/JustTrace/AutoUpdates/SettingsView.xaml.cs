namespace Telerik.JustTrace.AutoUpdates
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for SettingsView.xaml
  /// </summary>
  public partial class SettingsView : UserControl
  {
    /// <summary>
    /// Only loads the XAML. The check boxes have no bindings of their own.
    /// </summary>
    public SettingsView()
    {
      this.InitializeComponent();
    }
  }
}
