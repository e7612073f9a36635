namespace Telerik.JustTrace.Icons
{
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// Icons are embedded resources named after their files, e.g. "update_icon.png".
  /// </summary>
  public static class JustTraceIcons
  {
    /// <summary>
    /// Returns null when the assembly has no resource of that name.
    /// </summary>
    public static Stream LoadAsStream(string name, Assembly assembly)
    {
      return assembly.GetManifestResourceStream(name);
    }
  }
}
