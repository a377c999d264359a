using System.Xml;

namespace APIMid.Utils
{
    /// <summary>
    /// Reading helpers for XmlNode
    /// </summary>
    public static class XmlExtend
    {
        /// <summary>
        /// The attribute's value, or defaultValue when the node has no such attribute.
        /// </summary>
        public static string GetAttribute(this XmlNode node, string name, string defaultValue = "")
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// The inner text of the first node that xpath selects, or defaultValue when there is none.
        /// </summary>
        public static string GetSingleNodeText(this XmlNode node, string xpath, string defaultValue)
        {
            XmlNode child = node.SelectSingleNode(xpath);
            return child == null ? defaultValue : child.InnerText;
        }
    }
}
