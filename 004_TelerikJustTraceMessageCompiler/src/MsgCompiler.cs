/*
 * Reads an event manifest and writes a managed object format (MOF) text file that describes each
 * provider's events as WMI event trace classes. Compile loads the whole manifest and walks each
 * provider in three passes. The first pass writes one class for the provider, derived from
 * EventTrace. The second writes one class per task, derived from the provider class. The third
 * writes one class per template, derived from the class of the task named by the first event that
 * uses that template, with one property per field. GetCorrespondingType and GetQualifiers turn
 * each field's manifest inType into the MOF type and qualifiers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telerik.JustTrace.MessageCompiler
{
    public class MsgCompiler
    {
        public void Compile(string inputFile, string outputFile)
        {
            // Manifest elements must be in this namespace; elements in any other namespace are not
            // found, so their providers, tasks or templates produce no output.
            XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/win/2004/08/events");

            XElement root = XElement.Load(inputFile);
            // The output file is created or overwritten and is closed when Compile leaves this
            // block, even when an exception ends it partway.
            using (StreamWriter writer     = new StreamWriter(outputFile))
            {
                var providers                      = root.Descendants(ns + "events").Descendants(ns + "provider");
                foreach (var provider              in providers)
                {
                    var templates                        = provider.Descendants(ns + "templates").Descendants(ns + "template");
                    // Placeholders: {0} is the qualifier list, {1} the class name, {2} the base
                    // class, {3} and {5} the braces, and {4} the property lines.
                    string formatBaseClass               = "{0}\r\nclass {1} : {2}\r\n{3}\r\n{4}\r\n{5};";
                    // A provider without a name or guid attribute makes Value throw, and nothing
                    // is written for that provider.
                    writer.WriteLine(string.Format(formatBaseClass, string.Format("[dynamic: ToInstance, Description(\"{0}\"), guid(\"{1}\"), locale(\"MS\\\\0x409\")]", provider.Attribute("name").Value, provider.Attribute("guid").Value), provider.Attribute("name").Value, "EventTrace", '{', string.Empty, '}'));
                    var tasks                            = provider.Descendants(ns + "tasks").Descendants(ns + "task");
                    // Task classes are written before any template class, because each template
                    // class derives from one of them.
                    foreach (var task                    in tasks)
                    {
                        // A task named Load gives class Load_V0 derived from the provider's class,
                        // and its eventGUID becomes the class guid.
                        writer.WriteLine(string.Format(formatBaseClass, string.Format("[dynamic: ToInstance, Description(\"{0}\"), guid(\"{1}\"), EventVersion(0), DisplayName(\"{0}\")]", task.Attribute("name").Value, task.Attribute("eventGUID").Value), task.Attribute("name").Value + "_V0", provider.Attribute("name").Value, '{', string.Empty, '}'));
                    }
                    var events                           = provider.Descendants(ns + "events").Descendants(ns + "event");
                    var opcodes                          = provider.Descendants(ns + "opcodes").Descendants(ns + "opcode");
                    foreach (var templ                   in templates)
                    {
                        var data                               = templ.Descendants(ns + "data");
                        // Field elements are matched only in the literal namespace
                        // ProviderNamespace, not in the manifest namespace.
                        XNamespace rns                         = XNamespace.Get("ProviderNamespace");
                        var eventData                          = templ.Descendants(rns + "EventData");
                        // Only element children become properties, in document order; text and
                        // comment nodes are skipped.
                        var nodes                              = eventData.Nodes().Where(n => n.NodeType.Equals(XmlNodeType.Element));
                        StringBuilder properties               = new StringBuilder();
                        foreach (var node in nodes)
                        {
                            var prop               = node as XElement;
                            // The field must have a data element of the same name with an inType,
                            // or First or Value throws.
                            var inType             = data.Where(data1 => data1.Attribute("name").Value == prop.Name.LocalName).First().Attribute("inType").Value;

                            var correspondingType  = GetCorrespondingType(inType);
                            // Binary is tested before the next line replaces it, because
                            // afterwards it cannot be told apart from a plain uint8.
                            bool isBaseArray       = correspondingType.Equals("binary");
                            correspondingType      = correspondingType.Equals("binary") ? "uint8" : correspondingType;
                            // The WmiDataId is the field's first node with its first character
                            // dropped, so <Size>%2</Size> with inType win:UInt32 gives
                            // [WmiDataId(2), Description("Size"), read] uint32 Size; and a binary
                            // field Data with %3 gives [WmiDataId(3), Description("Data"), read,
                            // WmiSizeIs("DataLength")] uint8 Data[];. An empty element has no
                            // first node and throws.
                            properties.AppendLine(string.Format("{0} {1} {2}{3};", string.Format("[WmiDataId({0}), Description(\"{1}\"), {2}read{3}]", prop.FirstNode.ToString().Trim().Substring(1), prop.Name.LocalName, (correspondingType.Equals("string") ? "StringTermination(\"NullTerminated\"), format(\"w\"), " : string.Empty) + GetQualifiers(inType), isBaseArray ? string.Format(", WmiSizeIs(\"{0}Length\")", prop.Name.LocalName) : string.Empty), correspondingType, prop.Name.LocalName, isBaseArray ? "[]" : string.Empty));
                        }
                        // Each template needs at least one event that references it, and that
                        // event's task, and its opcode where it names one, must be declared in the
                        // same provider, or First throws. An event with no opcode has the default
                        // one, win:Info, whose value is 0.
                        var xmlEvent                           = events.Where(e => templ.Attribute("tid").Value.Equals((string)e.Attribute("template"))).First();
                        var xmlEventOpCode                     = xmlEvent.Attribute("opcode") == null ? null : opcodes.Where(o => o.Attribute("name").Value.Equals(xmlEvent.Attribute("opcode").Value)).First();
                        // An event without a task attribute throws here.
                        var xmlTask                           = tasks.Where(tsk => tsk.Attribute("name").Value.Equals(xmlEvent.Attribute("task").Value)).First();
                        // The template's tid names both the class (tid_V0) and its Description,
                        // and the task's class is the base class. The accumulated property lines
                        // fill the class body.
                        writer.WriteLine(string.Format(formatBaseClass, string.Format("[dynamic: ToInstance, Description(\"{0}\"), EventType({1}), EventTypeName(\"{2}\")]", templ.Attribute("tid").Value, xmlEventOpCode == null ? "0" : xmlEventOpCode.Attribute("value").Value, xmlEvent.Attribute("symbol").Value), templ.Attribute("tid").Value + "_V0", xmlTask.Attribute("name").Value + "_V0", '{', properties, '}'));
                    }
                }
            }

        }

        /// <summary>
        /// Maps a manifest inType to a MOF type name by exact, case-sensitive comparison. Hex
        /// integers map to the unsigned type of the same width, and FILETIME maps to uint64.
        /// </summary>
        private static string GetCorrespondingType(string type)
        {
            string result = null;
            if (type.Equals("win:AnsiString"))
            {
                result = "string";
            }
            else if (type.Equals("win:UnicodeString"))
            {
                result = "string";
            }
            else if (type.Equals("win:Int8"))
            {
                result = "sint8";
            }
            else if (type.Equals("win:UInt8"))
            {
                result = "uint8";
            }
            else if (type.Equals("win:Int16"))
            {
                result = "sint16";
            }
            else if (type.Equals("win:UInt16"))
            {
                result = "uint16";
            }
            else if (type.Equals("win:Int32"))
            {
                result = "sint32";
            }
            else if (type.Equals("win:UInt32"))
            {
                result = "uint32";
            }
            else if (type.Equals("win:Int64"))
            {
                result = "sint64";
            }
            else if (type.Equals("win:UInt64"))
            {
                result = "uint64";
            }
            else if (type.Equals("win:Float"))
            {
                result = "real32";
            }
            else if (type.Equals("win:Double"))
            {
                result = "real64";
            }
            else if (type.Equals("win:Boolean"))
            {
                result = "boolean";
            }
            else if (type.Equals("win:Binary"))
            {
                result = "binary";
            }
            else if (type.Equals("win:GUID"))
            {
                // GUID and SID fields are objects; GetQualifiers adds the extension that names
                // them. SYSTEMTIME maps to an empty string, which gives a field with no type name,
                // and unlisted types give null, which makes the binary test above throw.
                result = "object";
            }
            else if (type.Equals("win:Pointer"))
            {
                result = "uint32";
            }
            else if (type.Equals("win:FILETIME"))
            {
                result = "uint64";
            }
            else if (type.Equals("win:SYSTEMTIME"))
            {
                result = "";
            }
            else if (type.Equals("win:SID"))
            {
                result = "object";
            }
            else if (type.Equals("win:HexInt8"))
            {
                result = "uint8";
            }
            else if (type.Equals("win:HexInt16"))
            {
                result = "uint16";
            }
            else if (type.Equals("win:HexInt32"))
            {
                result = "uint32";
            }
            else if (type.Equals("win:HexInt64"))
            {
                result = "uint64";
            }

            return result;
        }

        /// <summary>
        /// Qualifiers that tell a reader how to take a field of the given type: the extension of an
        /// object, a pointer whose size is the event's own, or an integer shown in hex.
        /// </summary>
        private static string GetQualifiers(string type)
        {
            // Each result ends in a comma and space, because the caller writes read right after
            // it; the HexInt prefix covers all four hex widths.
            return type.Equals("win:GUID") ? "extension(\"Guid\"), "
                 : type.Equals("win:SID") ? "extension(\"Sid\"), "
                 : type.Equals("win:Pointer") ? "pointer, "
                 : type.StartsWith("win:HexInt") ? "format(\"x\"), "
                 : string.Empty;
        }
    }
}
