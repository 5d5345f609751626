using System;
using System.Xml.Serialization;
using System.Collections;

/// <summary>
/// Index based on tags
/// </summary>
public class XMLNode : Hashtable
{
    /// <summary>
    /// Get a nodelist using a '>' delimited path
    /// </summary>
    public XMLNodeList GetNodeList(string path)
    {
        return GetObject(path) as XMLNodeList;
    }

    /// <summary>
    /// Get a single node using a '>' delimited path
    /// </summary>
    public XMLNode GetNode(string path)
    {
        return GetObject(path) as XMLNode;
    }

    /// <summary>
    /// Get a specific string using a '>' delimited path
    /// </summary>
    public string GetValue(string path)
    {
        return GetObject(path) as string;
    }

    /// <summary>
    /// Gets a value based on a path and then does an int.parse on it
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public int GetValueAsInt(string path)
    {
        return int.Parse(GetValue(path));
    }

    /// <summary>
    /// Gets the object specified by a '>' delimited path, where list entries are selected by index
    /// </summary>
    private object GetObject(string path)
    {
        // In "item>2>name", the key "item" holds a list, so the next segment "2" is an index into
        // it.
        string[] items = path.Split('>');

        XMLNode current = this;
        XMLNodeList nodeList = null;

        bool lastWasNodeList = false;

        for (int i = 0; i < items.Length; i++)
        {
            if (lastWasNodeList)
            {
                // A non-numeric index throws FormatException, and an out-of-range one throws
                // ArgumentOutOfRangeException.
                current = (XMLNode)nodeList[int.Parse(items[i])];
                lastWasNodeList = false;
                continue;
            }

            // A missing key yields null from the Hashtable, so GetValue returns null and
            // GetValueAsInt then throws.
            object o = current[items[i]];

            if (o is ArrayList)
            {
                // Lists stored in the table must be XMLNodeList, because a plain ArrayList fails
                // this cast.
                nodeList = (XMLNodeList)o;
                lastWasNodeList = true;
                continue;
            }

            return o;
        }

        // A path ending on a list key returns the whole list.
        if (lastWasNodeList)
        {
            return nodeList;
        }

        return current;
    }
}


/// <summary>
/// Stack based on XMLNodes
/// </summary>
public class XMLNodeList : ArrayList
{
	/// <summary>
	/// Pops the last element off the list
	/// </summary>
	/// <returns></returns>
	public XMLNode Pop()
	{
		XMLNode node = null;
		// An empty list throws here.
		node = this[Count - 1] as XMLNode;
		Remove(node);
		return node;
	}

	/// <summary>
	/// Pushes on a new node
	/// </summary>
	/// <param name="item"></param>
	/// <returns></returns>
	public int Push(XMLNode item)
	{
		Add(item);
		// Returns the new count, not the index of the pushed node.
		return Count;
	}
}
