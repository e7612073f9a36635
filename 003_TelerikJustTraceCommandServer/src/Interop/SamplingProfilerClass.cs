/*
 * Binds the sampling profiler COM class by its CLSID; constructing it creates the native object,
 * which serves the ISamplingProfiler calls.
 */
namespace Telerik.JustTrace.CommandServer.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("4681113A-86F0-44CE-855B-FED84C0924E5"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SamplingProfilerClass : SamplingProfiler, ISamplingProfiler
    {
        /// <summary>
        /// Each extern InternalCall body is supplied by the runtime, which dispatches to the COM
        /// object; the DispIds match the ISamplingProfiler declarations.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern int EnableSampling();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern int DisableSampling();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern int SendProfiledInformation();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern int GetSnapshot();
    }
}
