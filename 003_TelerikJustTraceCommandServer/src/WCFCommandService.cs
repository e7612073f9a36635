/*
 * Serves the WCF side of the command contracts. The pipe host creates this class, and each call is
 * forwarded to the profiler that the COM server stored in its static fields. Close and Config
 * throw NotSupportedException, leaving lifecycle and setup to the COM object, while the other
 * operations return the profiler's own status. Because IncludeExceptionDetailInFaults is set, any
 * exception thrown here, including one from a profiler field that is still null, reaches the pipe
 * client as a fault carrying its detail.
 */
using System.Runtime.InteropServices;
using System.ServiceModel;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// ComVisible(false) keeps this class from being exposed to COM.
    /// </summary>
    [ComVisible(false)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class WCFCommandService : IPerformaceCommandServer, ISamplingCommandServer, IMemoryCommandServer
    {
        /// <summary>
        /// Close is an OperationContract, so a pipe client can call it, but here it faults;
        /// shutdown goes through the COM object instead.
        /// </summary>
        int IPerformaceCommandServer.ClosePerformaceCommandServer()
        {
            throw new System.NotSupportedException();
        }

        int IPerformaceCommandServer.ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, int level, ref string endPoint)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Enables the tracing.
        /// </summary>
        int IPerformaceCommandServer.EnableTrace()
        {
            // Unlike the COM-side method, there is no -1 fallback here; a tracing Config call must
            // have stored the profiler first.
            return WCFCommandServer.performanceProfiler.EnableTrace();
        }

        /// <summary>
        /// Disables the tracing.
        /// </summary>
        int IPerformaceCommandServer.DisableTrace()
        {
            return WCFCommandServer.performanceProfiler.DisableTrace();
        }

        /// <summary>
        /// Gets the tracing profiler snapshot.
        /// </summary>
        int IPerformaceCommandServer.GetTracingProfilerSnapshot()
        {
            return WCFCommandServer.performanceProfiler.GetSnapshot();
        }

        int ISamplingCommandServer.CloseSamplingCommandServer()
        {
            throw new System.NotSupportedException();
        }

        int ISamplingCommandServer.ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, int level, ref string endPoint)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Enables the sampling process.
        /// </summary>
        int ISamplingCommandServer.EnableSampling()
        {
            // Reads the same static field as the COM-side sampling methods, so both paths drive
            // one profiler.
            return WCFCommandServer.samplingProfiler.EnableSampling();
        }

        /// <summary>
        /// Disables the sampling process.
        /// </summary>
        int ISamplingCommandServer.DisableSampling()
        {
            return WCFCommandServer.samplingProfiler.DisableSampling();
        }

        /// <summary>
        /// Sends the profiled information.
        /// </summary>
        int ISamplingCommandServer.SendProfiledInformation()
        {
            return WCFCommandServer.samplingProfiler.SendProfiledInformation();
        }

        /// <summary>
        /// Gets the sampling profiler snapshot.
        /// </summary>
        int ISamplingCommandServer.GetSamplingProfilerSnapshot()
        {
            // No try/catch here: a profiler exception becomes a fault for the client, not the -1
            // that the COM path returns.
            return WCFCommandServer.samplingProfiler.GetSnapshot();
        }


        int IMemoryCommandServer.CloseMemoryCommandServer()
        {
            throw new System.NotSupportedException();
        }

        int IMemoryCommandServer.ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, int level, ref string endPoint)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Dumps the managed memory data.
        /// </summary>
        int IMemoryCommandServer.GetMemoryProfilerSnapshot()
        {
            // Maps the memory snapshot request onto DumpMemoryData, as the COM-side method does.
            return WCFCommandServer.memoryProfiler.DumpMemoryData();
        }
    }
}
