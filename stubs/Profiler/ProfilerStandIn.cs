// Stand-in for the native profiler, which these machines lack: the object that the profiler
// hands to the command server's Config…Relay calls, keeping the state its commands change.
using System.Runtime.InteropServices;
using Telerik.JustTrace.CommandServer.Interop;

namespace Stubs
{
	public class ProfilerStandIn : IPerformanceProfiler, ISamplingProfiler, IMemoryProfiler
	{
		public bool Tracing { get; private set; }
		public bool Sampling { get; private set; }
		public int Snapshots { get; private set; }
		public int InformationSent { get; private set; }
		public int MemoryDumps { get; private set; }

		/// <summary>
		/// When set, GetSnapshot throws as a failing native call would.
		/// </summary>
		public bool FailSnapshots { get; set; }

		public int EnableTrace()
		{
			Tracing = true;
			return 0;
		}

		public int DisableTrace()
		{
			Tracing = false;
			return 0;
		}

		public int EnableSampling()
		{
			Sampling = true;
			return 0;
		}

		public int DisableSampling()
		{
			Sampling = false;
			return 0;
		}

		public int SendProfiledInformation()
		{
			return ++InformationSent;
		}

		public int GetSnapshot()
		{
			if (FailSnapshots) {
				throw new COMException("Snapshot failed", unchecked((int)0x80004005));
			}
			return ++Snapshots;
		}

		public int DumpMemoryData()
		{
			return ++MemoryDumps;
		}
	}
}
