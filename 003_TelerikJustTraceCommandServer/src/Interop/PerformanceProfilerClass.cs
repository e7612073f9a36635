/*
 * Binds the performance profiler COM class by its CLSID; new creates the native object, and the
 * tracing and snapshot calls are forwarded to it.
 */
namespace Telerik.JustTrace.CommandServer.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No class interface is generated, so the object is reached only through the interfaces it
    /// implements.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("9180FC24-0BC1-4A0E-ABEC-5F860697BD66")]
    public class PerformanceProfilerClass : PerformanceProfiler, IPerformanceProfiler
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern int EnableTrace();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern int DisableTrace();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern int GetSnapshot();
    }
}
