/*
 * Parses Event and Cdr messages shaped like the gateway's and checks that the XmlExtend readers
 * return the given default when an attribute or child element is absent.
 */
using System.Xml;
using APIMid.Utils;
using Xunit;

namespace APIMid.Tests
{
    public class XmlExtendTests
    {
        [Fact]
        public void EventWithoutLineNumber_ReadsAsEmpty()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Event attribute=\"BUSY\"><ext/></Event>");
            XmlNode root = doc.SelectSingleNode("Event");

            Assert.Equal("BUSY", root.GetAttribute("attribute", ""));
            // An ext element without an id gives the default, the same reading as an event with no
            // line number.
            Assert.Equal("", root.SelectSingleNode("ext").GetAttribute("id", ""));
            Assert.Equal("", root.GetAttribute("missing"));
        }

        [Fact]
        public void CdrWithoutTrunk_ReadsTheDefault()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Cdr><CPN>801</CPN><CDPN>802</CDPN></Cdr>");
            XmlNode root = doc.SelectSingleNode("Cdr");

            Assert.Equal("801", root.GetSingleNodeText("CPN", ""));
            // TrunkNumber is absent, so SelectSingleNode finds nothing and GetSingleNodeText falls
            // back to the given default.
            Assert.Equal("", root.GetSingleNodeText("TrunkNumber", ""));
        }
    }
}
