/*
 * Sends text to an attached debugger through the Win32 OutputDebugString call.
 */
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer
{
	static class DebugConsole
	{
		[DllImport("kernel32.dll")]
		internal static extern void OutputDebugString(string lpOutputString);
	}
}
