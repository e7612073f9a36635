/*
 * Declares the native sampling profiler's dual COM interface, letting managed code toggle
 * sampling, send profiled data and take snapshots.
 */
namespace Telerik.JustTrace.CommandServer.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("B89FB18B-63E9-48EC-972F-EDE1EE10D2C2"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    public interface ISamplingProfiler
    {
        /// <summary>
        /// Declaration order fixes the vtable slots, so reordering breaks early-bound calls; a
        /// failing HRESULT surfaces as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        int EnableSampling();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        int DisableSampling();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        int SendProfiledInformation();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        int GetSnapshot();
    }
}
