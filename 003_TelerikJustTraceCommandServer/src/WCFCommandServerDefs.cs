/*
 * Defines the three command contracts, each serving both as a COM dual interface with fixed
 * DispIds and as a WCF service contract. Only members marked OperationContract are exposed over
 * the pipe. The Config methods, which take a COM profiler object and a ref endpoint, are called
 * through COM to set up that pipe host.
 */
using System.Runtime.InteropServices;
using System.ServiceModel;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
	[ServiceContract]
	[Guid("D71D9B9F-95D0-4D2D-BAF1-D6E3974F53EA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IPerformaceCommandServer
	{
		/// <summary>
		/// Closes the command server.
		/// </summary>
		[DispId(1)]
		[OperationContract]
		int ClosePerformaceCommandServer();

		/// <summary>
		/// Not an OperationContract: this method is called through COM, and it returns the chosen
		/// endpoint through the ref parameter.
		/// </summary>
		[DispId(2)]
		int ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, int level, ref string endPoint);

		[OperationContract, DispId(3)]
		int EnableTrace();

		[DispId(4), OperationContract]
		int DisableTrace();

		[OperationContract, DispId(5)]
		int GetTracingProfilerSnapshot();
	}

	/// <summary>
	/// The three contract GUIDs differ in only one group; each must stay distinct, because COM
	/// registers each interface under its own id.
	/// </summary>
	[ServiceContract]
	[Guid("D71D9B9F-95D0-4D2D-BAF2-D6E3974F53EA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISamplingCommandServer
	{
		/// <summary>
		/// Closes the command server.
		/// </summary>
		[DispId(1)]
		[OperationContract]
		int CloseSamplingCommandServer();

		[DispId(2)]
		int ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, int level, ref string endPoint);

		[OperationContract, DispId(3)]
		int EnableSampling();

		[OperationContract, DispId(4)]
		int DisableSampling();

		[DispId(5), OperationContract]
		int SendProfiledInformation();

		[OperationContract, DispId(6)]
		int GetSamplingProfilerSnapshot();
	}

	[ServiceContract]
	[Guid("D71D9B9F-95D0-4D2D-BAF3-D6E3974F53EA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMemoryCommandServer
	{
		/// <summary>
		/// Closes the command server.
		/// </summary>
		[DispId(1)]
		[OperationContract]
		int CloseMemoryCommandServer();

		[DispId(2)]
		int ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, int level, ref string endPoint);

		/// <summary>
		/// Dumps the managed memory data.
		/// </summary>
		[OperationContract]
		int GetMemoryProfilerSnapshot();
	}
}
