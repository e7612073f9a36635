/*
 * Acts as the COM object that a profiler host activates to relay commands. A Config method stores
 * the profiler callback in a static field, watches the profilee process, and opens a named-pipe
 * WCF host whose service forwards incoming calls to those same static fields. Once the host is
 * open, a named global event is set so the other side knows the endpoint is listening. Closing, or
 * the profilee exiting, sets the AutoResetEvent that Main waits on, which ends the process. The
 * static registration methods write and remove the registry entries COM needs to launch this
 * executable.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Timers;
using Microsoft.Win32;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the three command interfaces. The Guid here is
	/// the CLSID that the registry methods write.
	/// </summary>
	[ProgId("JustTrace.CommandServer")]
	[Guid("8A684259-AD8E-4C84-B319-00EF337879FF")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class WCFCommandServer : IPerformaceCommandServer, ISamplingCommandServer, IMemoryCommandServer
	{
		/// <summary>
		/// Key under which each new instance publishes itself in the AppDomain data.
		/// </summary>
		internal const string WCFCommandsKey= @"Telerik.JustTrace.CommandServer.WCFCommandsKey";
		/// <summary>
		/// These fields are static so that the WCF service instances, which the host creates
		/// separately, can reach the profilers set through COM. Each field stays null until its
		/// Config method runs.
		/// </summary>
		internal static IPerformanceProfiler performanceProfiler;
		internal static ISamplingProfiler samplingProfiler;
		internal static IMemoryProfiler memoryProfiler;

		#region Com Registration

		/// <summary>
		/// Returns the type's GuidAttribute in registry form, braced and upper-case, e.g.
		/// {8A684259-AD8E-4C84-B319-00EF337879FF}. The type must carry a GuidAttribute.
		/// </summary>
		static string GetTypeGuid(Type t)
		{
			var attributes = TypeDescriptor.GetAttributes(t);
			var guidAttribute = attributes[typeof(GuidAttribute)] as GuidAttribute;
			return new Guid(guidAttribute.Value).ToString("B").ToUpper();
		}

		/// <summary>
		/// Falls back to the full type name when no ProgIdAttribute is present.
		/// </summary>
		static string GetProgId(Type t)
		{
			var attributes = TypeDescriptor.GetAttributes(t);
			var progIdAttribute = attributes[typeof(ProgIdAttribute)] as ProgIdAttribute;
			return progIdAttribute != null ? progIdAttribute.Value : t.FullName;
		}

		/// <summary>
		/// Uses the first assembly-level GuidAttribute as the type library id; First throws if the
		/// assembly has none.
		/// </summary>
		static string GetTypeLibGuid(Type t)
		{
			var attribute = t.Assembly.GetCustomAttributes(false).Where(a => a is GuidAttribute).First() as GuidAttribute;
			return new Guid(attribute.Value).ToString("B").ToUpper();
		}

		/// <summary>
		/// Marked for the framework's assembly registration; it delegates to the Type overload for
		/// this class.
		/// </summary>
		[ComRegisterFunction]
		public static void RegisterFunction()
		{
			RegisterFunction(typeof(WCFCommandServer));
		}

		/// <summary>
		/// Writes HKEY_CLASSES_ROOT entries for the type library, for each implemented interface,
		/// and for the AppID, CLSID and ProgId. LocalServer32 points at this executable, so COM
		/// launches it out of process. Requires write access to the classes root.
		/// </summary>
		public static void RegisterFunction(Type t)
		{
			const string TypeLibFormat = @"TypeLib\{0}\1.0\0\win{1}";
			const string AppIDFormat = "AppID\\{0}";
			const string RegistryKeyClsIdFormat = @"CLSID\{0}";
			const string RegistryKeyProgIdFormat = "{0}\\CLSID";

			var progId = GetProgId(t);
			var typeGuid = GetTypeGuid(t);
			var typeLibGuid = GetTypeLibGuid(t);
			var currentDir = Path.GetDirectoryName(t.Module.FullyQualifiedName);
			// bitness first picks the Libraries folder suffix and is then reassigned to the
			// TypeLib platform key. For example, a 32-bit process yields Libraries\x86 and then
			// win32.
			var bitness = IntPtr.Size == 8 ? "64" : "86";
			// root is two directories above the executable's folder, where the Libraries folder is
			// expected.
			var root = Path.GetDirectoryName(Path.GetDirectoryName(currentDir));
			var libPath = Path.Combine(root, string.Format("Libraries\\x{0}", bitness));
            bitness = IntPtr.Size == 8 ? "64" : "32";


			// The .tlb path reuses the module name, e.g. X.exe becomes Libraries\x86\X.tlb for a
			// 32-bit process.
			Registry.ClassesRoot.CreateSubKey(string.Format(TypeLibFormat, typeLibGuid, bitness))
				.SetValue(null, Path.Combine(libPath, t.Module.Name.Replace(".exe", ".tlb")));
			Registry.ClassesRoot.CreateSubKey(string.Format("TypeLib\\{0}\\1.0\\FLAGS", typeLibGuid))
				.SetValue(null, "0");
			Registry.ClassesRoot.CreateSubKey(string.Format("TypeLib\\{0}\\1.0\\HELPDIR", typeLibGuid))
				.SetValue(null, libPath);
			// The version key already exists from the CreateSubKey calls above, so OpenSubKey
			// returns it for writing.
			Registry.ClassesRoot.OpenSubKey(string.Format("TypeLib\\{0}\\1.0", typeLibGuid), true)
				.SetValue(null, t.Module.ToString().Replace(".exe", string.Empty));

			// Every interface the class implements gets a fixed ProxyStubClsid32 and a link back
			// to the type library for cross-process marshalling. Each interface must carry a
			// GuidAttribute, or First throws.
			t.GetInterfaces().ToList().ForEach(ti => {
				var tiGuid = 
					new Guid((ti.GetCustomAttributes(typeof(GuidAttribute), false).Cast<GuidAttribute>().First()).Value).ToString("B").ToUpper();
				Registry.ClassesRoot.CreateSubKey(string.Format("Interface\\{0}\\ProxyStubClsid32", tiGuid))
					.SetValue(null, "{00020424-0000-0000-C000-000000000046}");
				Registry.ClassesRoot.OpenSubKey(string.Format("Interface\\{0}", tiGuid), true)
					.SetValue(null, ti.Name);
				Registry.ClassesRoot.CreateSubKey(string.Format("Interface\\{0}\\TypeLib", tiGuid))
					.SetValue(null, typeLibGuid);
				Registry.ClassesRoot.OpenSubKey(string.Format("Interface\\{0}\\TypeLib", tiGuid), true)
					.SetValue("Version", "1.0");
			});

			Registry.ClassesRoot.CreateSubKey(string.Format(AppIDFormat, typeGuid))
				.SetValue(null, progId, RegistryValueKind.String);

			Registry.ClassesRoot.CreateSubKey(string.Format(@"CLSID\{0}\Implemented Categories\{1}", typeGuid, @"{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}"));

			Registry.ClassesRoot.OpenSubKey(string.Format(RegistryKeyClsIdFormat, typeGuid), true)
				.SetValue(null, progId);

			// The AppID value reuses the CLSID, matching the AppID key written above.
			Registry.ClassesRoot.OpenSubKey(string.Format(RegistryKeyClsIdFormat, typeGuid), true).SetValue("AppID", typeGuid);

			Registry.ClassesRoot.CreateSubKey(string.Format(RegistryKeyClsIdFormat + "\\ProgId", typeGuid))
				.SetValue(null, progId);

			// Registering LocalServer32 rather than InprocServer32 makes COM start this executable
			// as a separate process.
			Registry.ClassesRoot.CreateSubKey(string.Format(RegistryKeyClsIdFormat + "\\LocalServer32", typeGuid))
				.SetValue(null, t.Module.FullyQualifiedName);

			Registry.ClassesRoot.OpenSubKey(string.Format(RegistryKeyClsIdFormat + "\\LocalServer32", typeGuid), true)
				.SetValue("ServerExecutable", t.Module.FullyQualifiedName);

			Registry.ClassesRoot.CreateSubKey(string.Format(RegistryKeyProgIdFormat, progId))
				.SetValue(null, typeGuid);

			// The ProgId key exists because its CLSID subkey was created just before.
			Registry.ClassesRoot.OpenSubKey(progId, true)
				.SetValue(null, progId);
		}

		[ComUnregisterFunction]
		public static void UnregisterFunction()
		{
			UnregisterFunction(typeof(WCFCommandServer));
		}

		/// <summary>
		/// Removes the same trees that RegisterFunction writes. Each delete swallows
		/// ArgumentException, which DeleteSubKeyTree throws for a missing key, so a repeated or
		/// partial unregistration continues to the end.
		/// </summary>
		public static void UnregisterFunction(Type t)
		{
			string progId = GetProgId(t);
			string typeGuid = GetTypeGuid(t);

			try
			{
				Registry.ClassesRoot.DeleteSubKeyTree(string.Format("TypeLib\\{0}", GetTypeLibGuid(t)));
			}
			catch (ArgumentException)
			{

			}

			foreach (var ti in t.GetInterfaces())
			{
				try
				{
					Registry.ClassesRoot.DeleteSubKeyTree(string.Format("Interface\\{0}", GetTypeGuid(ti)));
				}
				catch (ArgumentException)
				{

				}
			}

			try
			{
				Registry.ClassesRoot.DeleteSubKeyTree(string.Format("AppID\\{0}", typeGuid));
			}
			catch (ArgumentException)
			{

			}

			try
			{
				Registry.ClassesRoot.DeleteSubKeyTree(string.Format("CLSID\\{0}", typeGuid));
			}
			catch (ArgumentException)
			{

			}

			try
			{
				Registry.ClassesRoot.DeleteSubKeyTree(progId);
			}
			catch (ArgumentException)
			{

			}
		}
		#endregion

		#region Profiler Controlling

		/// <summary>
		/// Serialises timer callbacks, which run on thread-pool threads and can overlap.
		/// </summary>
		private readonly object lockHolder = new object();
		private readonly Timer timer;
		private ServiceHost host;
		/// <summary>
		/// Volatile because the Config methods write it on COM call threads while the timer reads
		/// it on a pool thread. A value of 0 means no profilee is set yet, and the timer then does
		/// nothing.
		/// </summary>
		private volatile int profileeProcessId;

		public WCFCommandServer()
		{
			profileeProcessId = 0;
			// Start below enables the timer despite Enabled = false. The one-second poll therefore
			// runs from construction but acts only once a profilee id is set.
			timer = new Timer(1000) { Enabled = false };
			timer.Elapsed += OnTimerElapsed;
			timer.Start();

			// Publishing the instance under WCFCommandsKey lets code holding only the AppDomain
			// find it.
			AppDomain.CurrentDomain.SetData(WCFCommandsKey, this);
		}

		/// <summary>
		/// Looks for the profilee in the process list once a second, alongside the Exited event
		/// hooked in the Config methods. If the process is gone, the shutdown path runs. Exceptions
		/// are only logged, so later ticks still fire.
		/// </summary>
		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			lock (lockHolder) {
				// After Stop, Enabled is false, so a tick that was already queued does nothing.
				if (timer.Enabled && profileeProcessId > 0) {
					try {
						var processes = Process.GetProcesses();
						var p = processes.FirstOrDefault(pr => pr.Id == profileeProcessId);

						if (p == null) {
							DebugConsole.OutputDebugString(
								"WCFCommandServer has not found process " + profileeProcessId);
							// Stopping and disposing before ProfileeExited keeps later ticks from
							// reporting the same exit again.
							timer.Stop();
							timer.Dispose();
							ProfileeExited(null, EventArgs.Empty);
						}
					}
					catch (Exception ex) {
						DebugConsole.OutputDebugString(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// All three close methods share one helper because a single process serves every contract.
		/// </summary>
		public int ClosePerformaceCommandServer()
		{
			return CloseCommandServerHelper();
		}

		public int CloseMemoryCommandServer()
		{
			return CloseCommandServerHelper();
		}

		public int CloseSamplingCommandServer()
		{
			return CloseCommandServerHelper();
		}

		/// <summary>
		/// Closes command server.
		/// </summary>
		private int CloseCommandServerHelper()
		{
			// Fetches the event Main stored; setting it lets Main revoke the class object and
			// return, which ends the process. Returns 0 on success, or 1 when no event was stored,
			// as when the class is hosted outside Program.Main.
			var signaler = AppDomain.CurrentDomain.GetData(Program.AutoResetEventKey) as System.Threading.AutoResetEvent;
			bool resultOk = signaler != null;

			if (resultOk) {
				signaler.Set();
			}

			return resultOk ? 0 : 1;
		}

		/// <summary>
		/// Starts a WCF communication for performance profiling.
		/// </summary>
		/// <param name="processId">The process id.</param>
		/// <param name="endPoint">The end point.</param>
		int IPerformaceCommandServer.ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, int level,
		                                                           ref string endPoint)
		{
			// Records the profilee and hooks its Exited event before the host starts.
			// GetProcessById sits outside the try, so an id with no running process surfaces as an
			// exception rather than status 1.
			profileeProcessId = processId;

			DebugConsole.OutputDebugString("IPerformaceCommandServer.ConfigWCFRelay " + endPoint);

			var proccess = Process.GetProcessById(processId);
			proccess.EnableRaisingEvents = true;
			proccess.Exited += ProfileeExited;

			// Ends as 0 once the pipe host is open and the ready event is set, or 1 if any step in
			// the try throws.
			int returnValue = -1;

			try {
				performanceProfiler = profiler;

				// With level above 1, endPoint is replaced by a fresh pipe address and handed back
				// to the caller through ref.
				var uriString = GetUriString(level, ref endPoint);
				DebugConsole.OutputDebugString("Server URI: " + uriString + "\n");

				// The host creates its own WCFCommandService instances rather than using this
				// object, which is why the profiler references live in static fields.
				host = new ServiceHost(typeof (WCFCommandService), new Uri(uriString));

				var binding = CreateBinding();
				// All three contracts share one binding and the base address, so every profiler
				// kind is reached at the same endpoint.
				host.AddServiceEndpoint(typeof (IPerformaceCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof (ISamplingCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof (IMemoryCommandServer), binding, string.Empty);

				host.Open();

				// Readiness is signalled only after Open succeeds, so a waiter is not told to
				// connect before the pipe listens.
				FireCommandServerUpEvent("TracingCommandServer", endPoint);
				returnValue = 0;
			}
			catch (Exception ex) {
				returnValue = 1;
				DebugConsole.OutputDebugString(ex.ToString());
			}

			return returnValue;
		}

		/// <summary>
		/// Enables tracing.
		/// </summary>
		int IPerformaceCommandServer.EnableTrace()
		{
			// Returns the profiler's own result, or -1 if ConfigWCFTracingProfilerRelay has not
			// stored a profiler yet.
			DebugConsole.OutputDebugString("IPerformaceCommandServer.EnableTrace()");
			int retVal;
			if (performanceProfiler != null) {
				retVal = performanceProfiler.EnableTrace();
			}
			else {
				retVal = -1; //set some error state
			}

			return retVal;
		}

		/// <summary>
		/// Disables tracing.
		/// </summary>
		int IPerformaceCommandServer.DisableTrace()
		{
			int retVal;
			if (performanceProfiler != null) {
				retVal = performanceProfiler.DisableTrace();
			}
			else {
				retVal = -1; // some error state
			}

			return retVal;
		}

		/// <summary>
		/// Gets the tracing profiler snapshot.
		/// </summary>
		int IPerformaceCommandServer.GetTracingProfilerSnapshot()
		{
			int retVal;
			// Same null guard as EnableTrace: -1 until a tracing profiler is configured.
			if (performanceProfiler != null) {
				retVal = performanceProfiler.GetSnapshot();
			}
			else {
				retVal = -1; // some error state
			}
			return retVal;
		}

		/// <summary>
		/// Starts a WCF communication for sampling profiling.
		/// </summary>
		/// <param name="profiler">The profiler.</param>
		/// <param name="processId">The process id.</param>
		/// <param name="endPoint">The end point.</param>
		int ISamplingCommandServer.ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, int level,
		                                                         ref string endPoint)
		{
			// Mirrors the tracing setup, but stores the sampling profiler and uses the
			// SamplingCommandServer event prefix. returnValue needs no initial value because both
			// paths assign it.
			profileeProcessId = processId;
			DebugConsole.OutputDebugString("ISamplingCommandServer.ConfigWCFRelay " + endPoint);

			var proccess = Process.GetProcessById(processId);
			proccess.EnableRaisingEvents = true;
			proccess.Exited += ProfileeExited;

			int returnValue;

			try {
				samplingProfiler = profiler;

				var uriString = GetUriString(level, ref endPoint);
				DebugConsole.OutputDebugString("Server URI: " + uriString);

				host = new ServiceHost(typeof(WCFCommandService), new Uri(uriString));

				var binding = CreateBinding();
				host.AddServiceEndpoint(typeof(IPerformaceCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof(ISamplingCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof(IMemoryCommandServer), binding, string.Empty);

				host.Open();

				FireCommandServerUpEvent("SamplingCommandServer", endPoint);
				returnValue = 0;
			}
			catch (Exception ex) {
				returnValue = 1;
				DebugConsole.OutputDebugString(ex.ToString());
			}

			return returnValue;
		}

		private static NetNamedPipeBinding CreateBinding()
		{
			// NetNamedPipeBinding reaches only the local machine. Security is switched off, so
			// clients connect without transport authentication or message protection.
			return new NetNamedPipeBinding {
				Security = {
					Transport = { ProtectionLevel = ProtectionLevel.None },
					Mode = NetNamedPipeSecurityMode.None
				}
			};
		}

		/// <summary>
		/// Enables the sampling process.
		/// </summary>
		int ISamplingCommandServer.EnableSampling()
		{
			// -1 when no sampling profiler has been configured; otherwise the profiler's own
			// status.
			return samplingProfiler != null ? samplingProfiler.EnableSampling() : -1;
		}

		/// <summary>
		/// Disables the sampling process.
		/// </summary>
		int ISamplingCommandServer.DisableSampling()
		{
			return samplingProfiler != null ? samplingProfiler.DisableSampling() : -1;
		}

		/// <summary>
		/// Sends the profiled information.
		/// </summary>
		int ISamplingCommandServer.SendProfiledInformation()
		{
			return samplingProfiler != null ? samplingProfiler.SendProfiledInformation() : -1;
		}

		/// <summary>
		/// Gets the sampling profiler snapshot.
		/// </summary>
		int ISamplingCommandServer.GetSamplingProfilerSnapshot()
		{
			DebugConsole.OutputDebugString("ISamplingCommandServer.GetSamplingProfilerSnapshot START");
			// Starts at -1, so a missing profiler and a thrown exception both yield -1. Exceptions
			// are logged instead of reaching the COM caller.
			int returnValue = -1;
			try {
				returnValue = samplingProfiler != null ? samplingProfiler.GetSnapshot() : -1;
				return returnValue;
			}
			catch (Exception ex) {
				DebugConsole.OutputDebugString("ISamplingCommandServer.GetSamplingProfilerSnapshot ex: " + ex.ToString());
			}
			return returnValue;
		}


		/// <summary>
		/// Starts a WCF communication for memory profiling.
		/// </summary>
		/// <param name="profiler">The profiler.</param>
		/// <param name="processId">The process id.</param>
		/// <param name="endPoint">The end point.</param>
		int IMemoryCommandServer.ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, int level,
		                                                         ref string endPoint)
		{
			// Same sequence as the other Config methods, storing the memory profiler and using the
			// MemoryCommandServer event prefix.
			profileeProcessId = processId;
			DebugConsole.OutputDebugString("IMemoryCommandServer.ConfigWCFRelay " + endPoint);

			var proccess = Process.GetProcessById(processId);
			proccess.EnableRaisingEvents = true;
			proccess.Exited += ProfileeExited;

			int returnValue = -1;
			
			try {
				memoryProfiler = profiler;

				var uriString = GetUriString(level, ref endPoint);
				DebugConsole.OutputDebugString("Server URI: " + uriString);

				host = new ServiceHost(typeof(WCFCommandService), new Uri(uriString));

				var binding = CreateBinding();
				host.AddServiceEndpoint(typeof(IPerformaceCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof(ISamplingCommandServer), binding, string.Empty);
				host.AddServiceEndpoint(typeof(IMemoryCommandServer), binding, string.Empty);

				host.Open();

				FireCommandServerUpEvent("MemoryCommandServer", endPoint);
				returnValue = 0;
			}
			catch (Exception ex) {
				returnValue = 1;
				DebugConsole.OutputDebugString(ex.ToString());
			}

			return returnValue;
		}

		private static EventWaitHandleSecurity CreateEveryoneACL()
		{
			// Grants full control of the event to the well-known Everyone SID, so a process
			// running under another account can open it and wait on it.
			var everyone = new SecurityIdentifier(@"S-1-1-0");
			var eventRule = new EventWaitHandleAccessRule(everyone,
				EventWaitHandleRights.FullControl, AccessControlType.Allow);
			var sec = new EventWaitHandleSecurity();
			sec.AddAccessRule(eventRule);

			return sec;
		}

		/// <summary>
		/// Fires command server up event
		/// </summary>
		/// <param name="profilerPrefix">The profiler prefix.</param>
		/// <param name="endPoint">The end point.</param>
		private static void FireCommandServerUpEvent(string profilerPrefix, string endPoint)
		{
			var eventName = "Global\\" + profilerPrefix + endPoint;
			bool eventCreated;
			var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, eventName, out eventCreated, CreateEveryoneACL());
			waitHandle.Set();
			waitHandle.Close();
		}

		/// <summary>
		/// Dumps the managed memory data.
		/// </summary>
		int IMemoryCommandServer.GetMemoryProfilerSnapshot()
		{
			int retVal;
			if (memoryProfiler != null)
			{
				// Returns DumpMemoryData's result, or -1 when no memory profiler was configured.
				retVal = memoryProfiler.DumpMemoryData();
			}
			else
			{
				retVal = -1; // some error state
			}
			return retVal;
		}

		/// <summary>
		/// Both the Process.Exited handler and the timer call this, on different threads and
		/// possibly both for one exit. Each call just sets Main's event.
		/// </summary>
		private void ProfileeExited(object sender, EventArgs e)
		{
			// After the profilee process is terminated (explicitly or expectidly), close the command server process and all the relations.
			// (do not useless leaving idle processes).
			CloseCommandServerHelper();
		}

		#endregion

		#region Helpers

		private string GetAvailableEndPoint()
		{
            return string.Format("net.pipe://localhost/JustTrace/{0}", Guid.NewGuid());
		}

        private string GetUriString(int level, ref string endPoint)
		{
            // At level 0 or 1 the caller's endPoint is kept, so it must already be an absolute URI
            // that new Uri accepts.
            if (level > 1)
            {
                endPoint = GetAvailableEndPoint();
            }
            
            return endPoint;
		}
		#endregion
	}
}
