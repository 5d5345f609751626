// Stand-in for the XMLParser script (the small XML reader that comes with XMLNode.cs); it lives beside XMLNode,
// which it builds. Reading is the framework's XmlReader.
using System.IO;
using System.Xml;

/// <summary>
/// Each element becomes an XMLNode whose "_text" holds its text ("" when none), whose "@name" keys hold its
/// attributes and whose other keys each hold an XMLNodeList of the child elements with that tag.
/// </summary>
public class XMLParser
{
	/// <summary>Returns the document node, or null when the text is not well-formed XML.</summary>
	public XMLNode Parse(string content)
	{
		if (content == null)
		{
			return null;
		}

		XMLNode root = NewNode();
		XMLNodeList open = new XMLNodeList();
		open.Push(root);
		XmlReaderSettings settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, DtdProcessing = DtdProcessing.Prohibit };
		try
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(content), settings))
			{
				while (reader.Read())
				{
					XMLNode current = (XMLNode)open[open.Count - 1];
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							XMLNode node = NewNode();
							XMLNodeList siblings = current[reader.Name] as XMLNodeList;
							if (siblings == null)
							{
								siblings = new XMLNodeList();
								current[reader.Name] = siblings;
							}
							siblings.Push(node);
							bool empty = reader.IsEmptyElement;
							while (reader.MoveToNextAttribute())
							{
								node["@" + reader.Name] = reader.Value;
							}
							if (!empty)
							{
								open.Push(node);
							}
							break;
						case XmlNodeType.Text:
						case XmlNodeType.CDATA:
							current["_text"] = (string)current["_text"] + reader.Value;
							break;
						case XmlNodeType.EndElement:
							open.Pop();
							break;
					}
				}
			}
		}
		catch (XmlException)
		{
			return null;
		}
		return root;
	}

	private static XMLNode NewNode()
	{
		XMLNode node = new XMLNode();
		node["_text"] = string.Empty;
		return node;
	}
}
