using System.Xml;

namespace DemoOpcServer
{
    /// <summary>
    /// Returns an empty string when the attribute is absent, so callers test for empty rather than
    /// null.
    /// </summary>
    public static class XmlExtensions
    {
        /// <returns>returns an empty string when index not valid</returns>
        public static string GetSaveAttribute(this XmlNode xNode, string index)
        {
            string result = "";

            if (xNode.Attributes[index] != null)
            {
                result = xNode.Attributes[index].Value;
            }

            return result;
        }
    }
}
