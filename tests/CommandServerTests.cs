/*
 * Tests of the command server through its three command interfaces, with ProfilerStandIn in place
 * of the native profiler. Registration is checked by running the server exe under mono with /reg
 * and /UNREG and then reading HKEY_CLASSES_ROOT. Each relay test first shows that every command
 * returns -1 while no profiler is stored. It then configures a relay and drives it through both
 * WCFCommandServer and WCFCommandService, whose calls reach the same profiler. The close tests put
 * an AutoResetEvent in AppDomain data under Program.AutoResetEventKey and check that a close
 * request, or the profilee's exit, sets it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Stubs;
using Telerik.JustTrace.CommandServer;
using Xunit;

namespace Tests
{
	/// <summary>
	/// One class, so these tests never run in parallel: the profiler fields and the event in
	/// AppDomain data are shared. Each test clears the field it checks first.
	/// </summary>
	public class CommandServerTests
	{
		/// <summary>
		/// Passed as the profilee id so that the watched process stays alive for the whole test.
		/// </summary>
		static readonly int ThisProcess = Process.GetCurrentProcess().Id;

		/// <summary>
		/// Keys are closed after each read: Mono caches an open key, and would not see another
		/// process delete it.
		/// </summary>
		static object Value(string name)
		{
			using (var key = Registry.ClassesRoot.OpenSubKey(name)) {
				// GetValue(null) reads the key's default, unnamed value.
				return key.GetValue(null);
			}
		}

		static bool Exists(string name)
		{
			using (var key = Registry.ClassesRoot.OpenSubKey(name)) {
				return key != null;
			}
		}

		[Fact]
		public void RegistersAndUnregisters()
		{
			var exe = Path.Combine(Exe.Folder, "Telerik.JustTrace.CommandServer.exe");
			const string Clsid = @"CLSID\{8A684259-AD8E-4C84-B319-00EF337879FF}";
			const string TypeLib = @"TypeLib\{41FF2E02-5ED6-499D-99EF-226E6AD55CAF}";
			const string Interface = @"Interface\{D71D9B9F-95D0-4D2D-BAF1-D6E3974F53EA}";
			const string SamplingInterface = @"Interface\{D71D9B9F-95D0-4D2D-BAF2-D6E3974F53EA}";
			const string MemoryInterface = @"Interface\{D71D9B9F-95D0-4D2D-BAF3-D6E3974F53EA}";
			int exitCode;

			// The two switches differ in letter case, so this test also covers how the switch's
			// case is handled.
			Exe.Run(exe, "/reg", out exitCode);
			Assert.Equal(0, exitCode);
			// LocalServer32 must hold the exe's full path, the same one given to mono, so that COM
			// can start the server out of process.
			Assert.Equal(exe, Value(Clsid + @"\LocalServer32"));
			Assert.Equal("JustTrace.CommandServer", Value(Clsid + @"\ProgId"));
			Assert.Equal("{8A684259-AD8E-4C84-B319-00EF337879FF}", Value(@"JustTrace.CommandServer\CLSID"));
			Assert.Equal("JustTrace.CommandServer", Value(@"AppID\{8A684259-AD8E-4C84-B319-00EF337879FF}"));
			Assert.Equal("Telerik.JustTrace.CommandServer", Value(TypeLib + @"\1.0"));
			Assert.Equal("IPerformaceCommandServer", Value(Interface));
			// Only the performance interface's link back to the type library is checked.
			Assert.Equal("{41FF2E02-5ED6-499D-99EF-226E6AD55CAF}", Value(Interface + @"\TypeLib"));
			Assert.Equal("ISamplingCommandServer", Value(SamplingInterface));
			Assert.Equal("IMemoryCommandServer", Value(MemoryInterface));

			// Unregistering must remove every key that /reg wrote, including the whole CLSID tree.
			Exe.Run(exe, "/UNREG", out exitCode);
			Assert.Equal(0, exitCode);
			Assert.False(Exists(Clsid));
			Assert.False(Exists("JustTrace.CommandServer"));
			Assert.False(Exists(@"AppID\{8A684259-AD8E-4C84-B319-00EF337879FF}"));
			Assert.False(Exists(TypeLib));
			Assert.False(Exists(Interface));
			Assert.False(Exists(SamplingInterface));
			Assert.False(Exists(MemoryInterface));
		}

		[Fact]
		public void TracingRelayKeepsEndPointAndForwardsCommands()
		{
			// The field is cleared first because an earlier test may have stored a profiler, and
			// then the -1 checks would fail.
			WCFCommandServer.performanceProfiler = null;
			var profiler = new ProfilerStandIn();
			IPerformaceCommandServer server = new WCFCommandServer();
			IPerformaceCommandServer service = new WCFCommandService();
			Assert.Equal(-1, server.EnableTrace());
			Assert.Equal(-1, server.DisableTrace());
			Assert.Equal(-1, server.GetTracingProfilerSnapshot());

			var endPoint = "net.pipe://localhost/Tests/Tracing";
			// The relay sets a named manual-reset event whose name is this prefix plus the
			// endpoint. The event is created before the call so that WaitOne(0) can check it
			// without blocking.
			var up = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\TracingCommandServer" + endPoint);
			// With these arguments the endpoint comes back unchanged, while the sampling test
			// passes 2 and gets a different one.
			Assert.Equal(0, server.ConfigWCFTracingProfilerRelay(profiler, ThisProcess, 1, ref endPoint));
			Assert.Equal("net.pipe://localhost/Tests/Tracing", endPoint);
			Assert.True(up.WaitOne(0));

			server.EnableTrace();
			Assert.True(profiler.Tracing);
			service.DisableTrace();
			Assert.False(profiler.Tracing);
			service.EnableTrace();
			Assert.True(profiler.Tracing);
			server.DisableTrace();
			Assert.False(profiler.Tracing);
			Assert.Equal(1, server.GetTracingProfilerSnapshot());
			Assert.Equal(2, service.GetTracingProfilerSnapshot());
		}

		[Fact]
		public void SamplingRelayTakesFreshEndPointAndForwardsCommands()
		{
			WCFCommandServer.samplingProfiler = null;
			var profiler = new ProfilerStandIn();
			ISamplingCommandServer server = new WCFCommandServer();
			ISamplingCommandServer service = new WCFCommandService();
			Assert.Equal(-1, server.EnableSampling());
			Assert.Equal(-1, server.DisableSampling());
			Assert.Equal(-1, server.SendProfiledInformation());
			Assert.Equal(-1, server.GetSamplingProfilerSnapshot());

			var endPoint = "net.pipe://localhost/Tests/Sampling";
			// The ref endpoint is replaced with a new net.pipe address on localhost.
			Assert.Equal(0, server.ConfigWCFSamplingProfilerRelay(profiler, ThisProcess, 2, ref endPoint));
			Assert.StartsWith("net.pipe://localhost/", endPoint);
			Assert.NotEqual("net.pipe://localhost/Tests/Sampling", endPoint);

			server.EnableSampling();
			Assert.True(profiler.Sampling);
			service.DisableSampling();
			Assert.False(profiler.Sampling);
			service.EnableSampling();
			Assert.True(profiler.Sampling);
			server.DisableSampling();
			Assert.False(profiler.Sampling);
			Assert.Equal(1, server.SendProfiledInformation());
			Assert.Equal(2, service.SendProfiledInformation());
			Assert.Equal(1, server.GetSamplingProfilerSnapshot());
			Assert.Equal(2, service.GetSamplingProfilerSnapshot());

			// A COMException from the profiler becomes -1 instead of propagating.
			profiler.FailSnapshots = true;
			Assert.Equal(-1, server.GetSamplingProfilerSnapshot());
		}

		[Fact]
		public void MemoryRelayForwardsDumps()
		{
			WCFCommandServer.memoryProfiler = null;
			var profiler = new ProfilerStandIn();
			IMemoryCommandServer server = new WCFCommandServer();
			IMemoryCommandServer service = new WCFCommandService();
			Assert.Equal(-1, server.GetMemoryProfilerSnapshot());

			var endPoint = "net.pipe://localhost/Tests/Memory";
			Assert.Equal(0, server.ConfigWCFMemoryProfilerRelay(profiler, ThisProcess, 2, ref endPoint));
			Assert.StartsWith("net.pipe://localhost/", endPoint);

			Assert.Equal(1, server.GetMemoryProfilerSnapshot());
			Assert.Equal(2, service.GetMemoryProfilerSnapshot());
		}

		[Fact]
		public void CloseSignalsTheStoredEvent()
		{
			IMemoryCommandServer server = new WCFCommandServer();
			var closed = new AutoResetEvent(false);
			// The server looks the event up in AppDomain data when called, so storing it here is
			// enough.
			AppDomain.CurrentDomain.SetData(Program.AutoResetEventKey, closed);

			Assert.Equal(0, server.CloseMemoryCommandServer());
			Assert.True(closed.WaitOne(0));

			AppDomain.CurrentDomain.SetData(Program.AutoResetEventKey, null);
			// With no event stored, the close request returns 1 instead of 0.
			Assert.Equal(1, server.CloseMemoryCommandServer());
		}

		[Fact]
		public void ProfileeExitSignalsTheStoredEvent()
		{
			ISamplingCommandServer server = new WCFCommandServer();
			var closed = new AutoResetEvent(false);
			AppDomain.CurrentDomain.SetData(Program.AutoResetEventKey, closed);
			// sleep gives a profilee that exits about two seconds later.
			var profilee = Process.Start("sleep", "2");

			var endPoint = "net.pipe://localhost/Tests/Exit";
			Assert.Equal(0, server.ConfigWCFSamplingProfilerRelay(new ProfilerStandIn(), profilee.Id, 2, ref endPoint));
			// Not set yet, because the profilee is still running.
			Assert.False(closed.WaitOne(0));

			// Waits up to 15 seconds for the relay to notice the exit and set the event.
			Assert.True(closed.WaitOne(15000));
		}
	}
}
