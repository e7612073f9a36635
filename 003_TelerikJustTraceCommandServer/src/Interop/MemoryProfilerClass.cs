/*
 * Binds the memory profiler COM class by its CLSID; constructing it creates the native object, and
 * DumpMemoryData is forwarded to it.
 */
namespace Telerik.JustTrace.CommandServer.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("06051352-82A1-41DB-BA4F-12D9D3DF4767")]
    public class MemoryProfilerClass : MemoryProfiler, IMemoryProfiler
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern int DumpMemoryData();
    }
}
