/*
 * Declares the COM dual interfaces through which the server calls back into the profiler objects
 * passed to its Config methods. Each method returns an int status, and the DispIds fix the numbers
 * that late-bound callers use.
 */
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer.Interop
{
	[ComImport]
	[Guid("D26E185A-1F71-4CBD-90D7-1D00EAD53AFF")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
	public interface IPerformanceProfiler
	{
		#region Methods

		[DispId(1)]
		int EnableTrace();

		[DispId(2)]
		int DisableTrace();

		[DispId(3)]
		int GetSnapshot();
		#endregion
	}

	#region Memory Profiler Interop
	[ComImport, Guid("DCF54E84-8D1C-4BC4-AED2-7F63742AC011"),
	TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
	public interface IMemoryProfiler
	{
		#region Methods

		[DispId(1)]
		int DumpMemoryData();

		#endregion
	}
	#endregion
}
