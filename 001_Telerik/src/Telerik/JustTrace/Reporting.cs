namespace Telerik.JustTrace
{
  using System.Windows;

  /// <summary>
  /// Icons of a report, as the message box shows them.
  /// </summary>
  public enum ReportIcons
  {
    Info = MessageBoxImage.Information
  }

  public static class Reporting
  {
    /// <summary>
    /// Shows a modal message box owned by the given window, the header above the message.
    /// </summary>
    public static void Message(Window owner, string title, string header, string message, ReportIcons icon)
    {
      MessageBox.Show(owner, header + "\n\n" + message, title, MessageBoxButton.OK, (MessageBoxImage)icon);
    }
  }
}
