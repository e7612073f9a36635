// Stand-in for the commercial WPF control suite: a plain WPF button and an empty theme base,
// the only members that this project calls, under the suite's XAML schema URI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Stands in for the suite's button; it behaves as the WPF button it derives from.
    /// </summary>
    public class RadButton : System.Windows.Controls.Button
    {
    }

    /// <summary>
    /// Stands in for the suite's theme base class.
    /// </summary>
    public class Theme
    {
    }
}
