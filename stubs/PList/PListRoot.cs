// Stand-in for the PList library's reader (PListRoot, PListDict, PListArray, PListString and the
// other element types): reads Apple-style XML property lists with System.Xml.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PList
{
    public class PListRoot
    {
        public IPListElement Root { get; set; }

        /// <summary>
        /// Reads the document's top element. The DOCTYPE is skipped, so nothing is fetched.
        /// </summary>
        public static PListRoot Load(Stream stream)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                XElement plist = XDocument.Load(reader).Root;
                XElement top = plist.Name.LocalName == "plist" ? plist.Elements().First() : plist;
                return new PListRoot { Root = Read(top) };
            }
        }

        static IPListElement Read(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "dict":
                    var dict = new PListDict();
                    var items = e.Elements().ToList();
                    for (int i = 0; i + 1 < items.Count; i += 2)
                        dict[items[i].Value] = Read(items[i + 1]);
                    return dict;
                case "array":
                    var array = new PListArray();
                    array.AddRange(e.Elements().Select(Read));
                    return array;
                case "string": return new PListString(e.Value);
                case "integer": return new PListInteger(long.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
                case "real": return new PListReal(double.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
                case "true": return new PListBool(true);
                case "false": return new PListBool(false);
                case "date": return new PListDate(DateTime.Parse(e.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
                case "data": return new PListData(Convert.FromBase64String(string.Concat(e.Value.Where(c => !char.IsWhiteSpace(c)))));
                default: throw new FormatException("Unknown plist element <" + e.Name.LocalName + ">");
            }
        }
    }
}
