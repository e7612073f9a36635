namespace Telerik.JustTrace.CommandServer.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the profiler's type library: new on it creates SamplingProfilerClass.
    /// </summary>
    [ComImport, Guid("B89FB18B-63E9-48EC-972F-EDE1EE10D2C2"), CoClass(typeof(SamplingProfilerClass))]
    public interface SamplingProfiler : ISamplingProfiler
    {
    }
}
