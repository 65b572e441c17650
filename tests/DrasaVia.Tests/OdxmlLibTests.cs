/*
 * Checks the OdXml classes both ways: a deploy document given as UTF-8 bytes is read and queried
 * by absolute path, attribute name and child index, then a document built in code is written to
 * text, read back and written again, and the two texts must match exactly.
 */
using System;
using System.Text;
using fenvolix.lang.xml;
using Xunit;

namespace DrasaVia.Tests
{
    public class OdxmlLibTests
    {
        [Fact]
        public void ReadsAndBuildsDeployDocument()
        {
            String content = "<fenvolix_os_deploy><catalog ver=\"7\" /><list_file>"
                + "<file file_name=\"a.zip\" sub_fold_name=\"\" /><file file_name=\"b.zip\" sub_fold_name=\"res/img\" />"
                + "</list_file></fenvolix_os_deploy>";
            Byte[] buf = Encoding.UTF8.GetBytes(content);

            OdXmlDocument doc = new OdXmlDocument();
            doc.LoadXml(buf, 0, buf.Length);
            Assert.Equal("7", doc.SelectSingleNode("/fenvolix_os_deploy/catalog").GetAttribute("ver"));
            OdXmlElement list_file = doc.SelectSingleNode("/fenvolix_os_deploy/list_file");
            Assert.Equal(2, list_file.Count);
            Assert.Equal("b.zip", list_file.GetItem(1).GetAttribute("file_name"));
            Assert.Equal("res/img", list_file.GetItem(1).GetAttribute("sub_fold_name"));
            // An attribute that is not present is expected to read as an empty string, while a
            // path with no matching node gives null.
            Assert.Equal("", list_file.GetItem(0).GetAttribute("no_such_att"));
            Assert.Null(doc.SelectSingleNode("/fenvolix_os_deploy/nothing"));

            OdXmlDocument built = new OdXmlDocument();
            OdXmlElement root = built.CreateElement("fenvolix_os_deploy");
            OdXmlElement catalog = built.CreateElement("catalog");
            catalog.SetAttribute("ver", "8");
            root.AppendChild(catalog);
            built.AppendChild(root);

            String xml = built.GetXml();
            // The text must begin with '<' itself, so nothing such as a byte order mark or
            // whitespace may come before the root element.
            Assert.Equal('<', xml[0]);
            OdXmlDocument loaded = new OdXmlDocument();
            loaded.LoadXml(xml);
            Assert.Equal("8", loaded.SelectSingleNode("/fenvolix_os_deploy/catalog").GetAttribute("ver"));
            Assert.Equal(xml, loaded.GetXml());
        }
    }
}
