/*
 * Gives an XML node's named attribute value as a string, or an empty string instead of null when
 * the attribute is absent.
 */
using System.Xml;

namespace DemoOpcServer
{
    public static class XmlExtensions
    {
        /// <returns>returns an empty string when attributeName not valid</returns>
        public static string GetSafeAttribute(this XmlNode xNode, string attributeName)
        {
            string result = "";

            if (xNode.Attributes[attributeName] != null)
            {
                result = xNode.Attributes[attributeName].Value;
            }

            return result;
        }
    }
}
