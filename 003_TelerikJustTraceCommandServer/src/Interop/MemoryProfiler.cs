namespace Telerik.JustTrace.CommandServer.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the profiler's type library: new on it creates MemoryProfilerClass.
    /// </summary>
    [ComImport, Guid("DCF54E84-8D1C-4BC4-AED2-7F63742AC011"), CoClass(typeof(MemoryProfilerClass))]
    public interface MemoryProfiler : IMemoryProfiler
    {
    }
}
