/*
 * Declares a theme subclass of the controls library's Theme base class.
 */
using Telerik.Windows.Controls;

namespace Telerik.JustTrace.UserInterface.Theme
{
    /// <summary>
    /// Without global::, the bare name Theme resolves to the enclosing Theme namespace.
    /// </summary>
    public class Windows7Theme : global::Telerik.Windows.Controls.Theme
    {
        public Windows7Theme()
        {
            
        }
    }
}
