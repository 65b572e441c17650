/*
 * Wraps System.Xml's XmlDocument behind a small API for loading, querying and writing XML.
 * OdXmlDocument owns the document, and each node it returns is wrapped in an OdXmlElement that
 * also keeps the owning document, which it needs for creating attributes. Lookups that find
 * nothing return null, and missing attributes read as empty strings.
 */
using System;
using System.IO;


using System.Xml;
using System.Text;


namespace fenvolix.lang.xml
{
    public class OdXmlDocument
    {
        public XmlDocument _xml = new XmlDocument();

        public bool _user_indent = false;

        public OdXmlDocument()
        {
            // With no resolver, external DTDs and entities named in loaded documents are not
            // fetched.
            _xml.XmlResolver = null;
        }

        public void LoadXml(ref String xml_content)
        {

            byte[] buf = Encoding.UTF8.GetBytes(xml_content);
            MemoryStream ms = new MemoryStream(buf, 0, buf.Length);
            _xml.Load(ms);
            ms.Close();
        }

        public void LoadXml(Byte[] buf, int offset, int len)
        {
            MemoryStream ms = new MemoryStream(buf, offset, len);
            _xml.Load(ms);
            ms.Close();
        }

        /// <summary>
        /// The argument is either a path or XML text: anything over 255 characters, or naming no
        /// existing file, is parsed as content. Always returns true; parse errors are thrown, not
        /// reported.
        /// </summary>
        public bool LoadXml(String file_path)
        {
            //파일 절대 경로 길이가 255 넘는 경우 문자열로 간주
            if (file_path.Length > 255)
            {
                this.LoadXml(ref file_path);
                return true;
            }

            if (!File.Exists(file_path))
            {
                this.LoadXml(ref file_path);
                return true;
            }

            _xml.Load(file_path);
            return true;
        }

        /// <summary>
        /// Serialises the whole document with the given encoding, indenting by four only when
        /// _user_indent is set.
        /// </summary>
        public byte[] GetXmlBuf(Encoding encoding)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter xtw = new XmlTextWriter(ms, encoding);
            if (_user_indent)
            {
                xtw.Indentation = 4;
                xtw.Formatting = Formatting.Indented;
            }

            _xml.WriteTo(xtw);
            // Flushing before taking the length makes sure all buffered output has reached the
            // stream.
            xtw.Flush();

            int len = (int)ms.Length;
            byte[] buf = new byte[len];
            ms.Position = 0;
            ms.Read(buf, 0, len);
            xtw.Close();
            ms.Close();

            return buf;
        }

        public String GetXml()
        {
            // An encoding without a byte-order mark keeps the preamble out of the bytes, so the
            // decoded string starts with the XML itself.
            return Encoding.UTF8.GetString(this.GetXmlBuf(new UTF8Encoding(false)));
        }

        public OdXmlElement CreateElement(String ele_name)
        {
            XmlElement ele = _xml.CreateElement(ele_name);
            return new OdXmlElement(_xml, ele);
        }

        public OdXmlElement SelectSingleNode(String xpath)
        {
            XmlNode ele = _xml.SelectSingleNode(xpath);
            if (ele == null) return null;

            return new OdXmlElement(_xml, ele);
        }

        public void AppendChild( OdXmlElement od_ele)
        {
            // XmlDocument accepts a single root element, and the node must come from this
            // document's CreateElement.
            _xml.AppendChild( od_ele._node );
        }
    }

    public class OdXmlElement
    {
        public XmlNode _node = null;
        public XmlDocument _xml = null;

        public OdXmlElement(XmlDocument xml, XmlNode node)
        {
            _xml = xml;
            _node = node;
        }

        public void SetAttribute(String att_name, String att_val)
        {
            // Appending an attribute whose name already exists replaces the old one, so this also
            // updates values.
            _node.Attributes.Append(_xml.CreateAttribute(att_name)).Value = att_val;
        }

        public String GetAttribute(String att_name)
        {
            if (_node.Attributes[att_name] == null) return "";
            return _node.Attributes[att_name].Value;
        }

        public void AppendChild(OdXmlElement od_ele)
        {
            _node.AppendChild(od_ele._node);
        }

        public int Count
        {
            get
            {
                // Counts every child node, including text and comments, not only elements.
                return _node.ChildNodes.Count;
            }
        }

        public OdXmlElement GetItem(int i)
        {
            return new OdXmlElement(_xml, _node.ChildNodes[i]);
        }

        public OdXmlElement SelectSingleNode(String xpath)
        {
            // The query runs twice, once to test for a match and once to wrap it.
            if (_node.SelectSingleNode(xpath) == null) return null;

            return new OdXmlElement(_xml, _node.SelectSingleNode(xpath));
        }
    }

}
