using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The type library GUID, read by WCFCommandServer.RegisterFunction for the TypeLib key.
[assembly: Guid("41FF2E02-5ED6-499D-99EF-226E6AD55CAF")]
[assembly: InternalsVisibleTo("Tests")]
