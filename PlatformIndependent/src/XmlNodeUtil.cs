/*
 * Parses XML text with external resolution disabled and returns the node FindNode finds by name.
 */
using System.Xml;

public static class XmlNodeUtil
{
  public static XmlNode LoadMainNodeFromText (string data, string nodeName = "Document")
  {
    var doc = new XmlDocument ();
    doc.XmlResolver = null;
    doc.LoadXml (data);
    var matchingNode = doc.FindNode (nodeName);
    return matchingNode;
  }
}
