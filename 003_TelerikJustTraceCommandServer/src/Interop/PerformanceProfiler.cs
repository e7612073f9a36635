namespace Telerik.JustTrace.CommandServer.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the profiler's type library: new on it creates PerformanceProfilerClass.
    /// </summary>
    [ComImport, Guid("D26E185A-1F71-4CBD-90D7-1D00EAD53AFF"), CoClass(typeof(PerformanceProfilerClass))]
    public interface PerformanceProfiler : IPerformanceProfiler
    {
    }
}
