/*
 * Tests of the message compiler exe, run under mono with an input manifest path and an output MOF
 * path. Each test loads Data/sample.man, edits it with LINQ to XML where needed, saves it to a
 * temp file and looks for fragments in the MOF text. The fragments show the mapping. The provider
 * becomes a class deriving from EventTrace, and each task becomes a versioned class under it. Each
 * event becomes a class under its task's class, and each template field becomes a property
 * numbered by WmiDataId from 1, with qualifiers chosen by its inType.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class MessageCompilerTests
    {
        /// <summary>
        /// The compiler and the sample manifest are both looked up beside the built tests.
        /// </summary>
        static readonly string Compiler = Path.Combine(Exe.Folder, "Telerik.JustTrace.MessageCompiler.exe");
        static readonly string Manifest = Path.Combine(Exe.Folder, "Data", "sample.man");

        [Fact]
        public void CompilesManifestToMof()
        {
            // GetTempFileName creates an empty file, which the compiler overwrites.
            var output = Path.GetTempFileName();
            int exitCode;
            Exe.Run(Compiler, "\"" + Manifest + "\" \"" + output + "\"", out exitCode);
            var mof = File.ReadAllText(output);

            Assert.Equal(0, exitCode);
            // The MOF uses CRLF line ends even under mono. The four backslashes of the C# literal
            // stand for two in the file.
            Assert.Contains("[dynamic: ToInstance, Description(\"SampleProvider\"), guid(\"{6B1A4C1E-2F0D-4C55-9A57-0E6C2B7D3A11}\"), locale(\"MS\\\\0x409\")]\r\nclass SampleProvider : EventTrace", mof);
            Assert.Contains("EventVersion(0), DisplayName(\"Call\")]\r\nclass Call_V0 : SampleProvider", mof);
            Assert.Contains("EventVersion(0), DisplayName(\"Load\")]\r\nclass Load_V0 : SampleProvider", mof);
            Assert.Contains("[dynamic: ToInstance, Description(\"CallEnter\"), EventType(10), EventTypeName(\"CallEnterEvent\")]\r\nclass CallEnter_V0 : Call_V0", mof);
            // String fields are marked null-terminated with format w.
            Assert.Contains("[WmiDataId(1), Description(\"Method\"), StringTermination(\"NullTerminated\"), format(\"w\"), read] string Method;", mof);
            Assert.Contains("[WmiDataId(2), Description(\"Depth\"), read] sint32 Depth;", mof);
            Assert.Contains("class LoadDone_V0 : Load_V0", mof);
            Assert.Contains("[WmiDataId(1), Description(\"ImageLength\"), read] uint32 ImageLength;", mof);
            // A byte array takes its length from the ImageLength field before it, through
            // WmiSizeIs.
            Assert.Contains("[WmiDataId(2), Description(\"Image\"), read, WmiSizeIs(\"ImageLength\")] uint8 Image[];", mof);
        }

        [Fact]
        public void TemplateWithoutEventIsReportedAndExitsNormally()
        {
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events";
            var manifest = XDocument.Load(Manifest);
            // Removing the last event, LoadDone, leaves a template that no event uses. The
            // compiler prints an InvalidOperationException yet still exits with 0, so the test
            // checks the printed text.
            manifest.Descendants(ns + "event").Last().Remove();
            var input = Path.GetTempFileName();
            manifest.Save(input);

            int exitCode;
            var printed = Exe.Run(Compiler, "\"" + input + "\" \"" + Path.GetTempFileName() + "\"", out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("System.InvalidOperationException", printed);
        }

        [Fact]
        public void EventsWithoutTemplateOrOpcodeCompile()
        {
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events";
            var manifest = XDocument.Load(Manifest);
            var loadDone = manifest.Descendants(ns + "event").Last();
            loadDone.Attribute("opcode").Remove();
            // Adds an event with task Call but no template or opcode, and also strips LoadDone's
            // opcode. Both must still compile, and LoadDone then gets EventType(0).
            loadDone.AddBeforeSelf(new XElement(ns + "event", new XAttribute("value", "3"), new XAttribute("symbol", "CallInfoEvent"), new XAttribute("task", "Call")));

            var mof = Compile(manifest);

            Assert.Contains("EventType(10), EventTypeName(\"CallEnterEvent\")]\r\nclass CallEnter_V0 : Call_V0", mof);
            Assert.Contains("EventType(0), EventTypeName(\"LoadDoneEvent\")]\r\nclass LoadDone_V0 : Load_V0", mof);
        }

        [Fact]
        public void FieldsOfGuidPointerSidAndHexTypesGetTypeAndQualifiers()
        {
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events";
            XNamespace rns = "ProviderNamespace";
            var manifest = XDocument.Load(Manifest);
            var template = manifest.Descendants(ns + "template").First();
            // Field i is added as Fi and mapped to %(i+3) because the template already has two
            // fields. So F0 gets WmiDataId 3 and F4 gets 7.
            var fields = new[] { "win:GUID", "win:Pointer", "win:SID", "win:HexInt32", "win:HexInt8" };
            for (int i = 0; i < fields.Length; i++)
            {
                template.Element(ns + "UserData").AddBeforeSelf(new XElement(ns + "data", new XAttribute("name", "F" + i), new XAttribute("inType", fields[i])));
                template.Descendants(rns + "EventData").First().Add(new XElement(rns + ("F" + i), "%" + (i + 3)));
            }

            var mof = Compile(manifest);

            // GUID and SID become object with an extension qualifier, Pointer becomes uint32 with
            // pointer, and the hex types keep their width with format x.
            Assert.Contains("[WmiDataId(3), Description(\"F0\"), extension(\"Guid\"), read] object F0;", mof);
            Assert.Contains("[WmiDataId(4), Description(\"F1\"), pointer, read] uint32 F1;", mof);
            Assert.Contains("[WmiDataId(5), Description(\"F2\"), extension(\"Sid\"), read] object F2;", mof);
            Assert.Contains("[WmiDataId(6), Description(\"F3\"), format(\"x\"), read] uint32 F3;", mof);
            Assert.Contains("[WmiDataId(7), Description(\"F4\"), format(\"x\"), read] uint8 F4;", mof);
        }

        /// <summary>
        /// The compiler reports errors by printing them, so any printed output fails the test.
        /// </summary>
        static string Compile(XDocument manifest)
        {
            var input = Path.GetTempFileName();
            var output = Path.GetTempFileName();
            manifest.Save(input);
            int exitCode;
            var printed = Exe.Run(Compiler, "\"" + input + "\" \"" + output + "\"", out exitCode);
            Assert.Equal(string.Empty, printed);
            return File.ReadAllText(output);
        }
    }
}
