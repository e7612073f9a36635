/*
 * Runs the executable as an out-of-process COM server. A single /reg or /unreg argument only
 * writes or removes the registry entries and then exits. Otherwise Main registers the server class
 * with COM and blocks on an AutoResetEvent stored in the AppDomain under AutoResetEventKey. When a
 * close request or the profilee's exit sets that event, Main revokes the registration. An
 * AssemblyResolve hook loads the Api assembly from the folder above the executable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Telerik.JustTrace.CommandServer
{
	static class Program
	{
		internal const string AutoResetEventKey = @"Telerik.JustTrace.CommandServer.AutoResetEventKey";

		/// <summary>
		/// Returns false for a registration switch so that Main exits. Any other single argument,
		/// compared in lower case, leads on to serving.
		/// </summary>
		private static bool ProcessArgs(string[] args)
		{
			var isCommandServerArgs = true;

			switch (args[0].ToLower())
			{
				case "/reg":
					WCFCommandServer.RegisterFunction(typeof(WCFCommandServer));
					isCommandServerArgs = false;
					break;
				case "/unreg":
					WCFCommandServer.UnregisterFunction(typeof(WCFCommandServer));
					isCommandServerArgs = false;
					break;
			}

			return isCommandServerArgs;
		}

		[MTAThread]
		static void Main(string[] args)
		{
			if (args != null && args.Length == 1) {
				var isCommandServerArgs = ProcessArgs(args);

				if (!isCommandServerArgs) {
					return;
				}
			}

			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			var are = new AutoResetEvent(false);
			AppDomain.CurrentDomain.SetData(AutoResetEventKey, are);

			var regInst = new RegistrationServices();
			// With SingleUse the class object hands out one instance, so each further activation
			// starts another server process.
			int dwRegister = regInst.RegisterTypeForComClients(
				typeof(WCFCommandServer),
				RegistrationClassContext.LocalServer | RegistrationClassContext.RemoteServer,
				RegistrationConnectionType.SingleUse);

			// Blocks the main thread until the event is signalled; returning earlier would revoke
			// the class and end the process.
			are.WaitOne();

			regInst.UnregisterTypeForComClients(dwRegister);
		}
		
		static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (args != null && 
				args.Name != null &&
				args.Name.StartsWith("Telerik.JustTrace.Api")) {
				// Comparing element 0 of the comma-split display name matches only the exact
				// simple name, not longer names that share the prefix. Failures are logged, and
				// returning null lets the load fail normally.
				var assemblyInfo = args.Name.Split(new char[]{','});

				if (assemblyInfo[0] == "Telerik.JustTrace.Api") {
					Assembly loadedAssembly = null;

					try {
                        var parent = System.IO.Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        var apiAssemblyLocation = Path.Combine(parent.FullName, "Telerik.JustTrace.Api.dll");
                        DebugConsole.OutputDebugString("WCFCommandServer try resolve = " + apiAssemblyLocation);
                        loadedAssembly = Assembly.LoadFile(apiAssemblyLocation);  
                        
                        DebugConsole.OutputDebugString("Telerik.JustTrace.Api.dll resolved");
					}
					catch (Exception ex) {
						loadedAssembly = null;
						DebugConsole.OutputDebugString(ex.ToString());
					}

					return loadedAssembly;
				}
			}

			return null;
		}
	}
}
