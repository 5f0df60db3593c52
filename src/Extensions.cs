/*
 * Extension methods for System.Xml nodes and System.IO directories. They create nodes through a
 * passed manager, set and read attributes with typed parsing, and pull trimmed text out of a node.
 * They build new standalone documents by writing nodes to text and parsing it again, copy or merge
 * node trees, and list files and folders that are neither hidden nor read-only. The node helpers
 * rely on OwnerD so that new nodes belong to the document of the node they are attached to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

public static class Extensions
{
    #region XmlNode Extensions
    /// <summary>
    /// A document's own OwnerDocument is null, so the node itself is returned in that case.
    /// AddAttribute, Copy and Merge use this to create new nodes in the right document.
    /// </summary>
    public static XmlDocument OwnerD(this XmlNode n)
    {
        if (n.NodeType == XmlNodeType.Document) return (XmlDocument)n;
        else return n.OwnerDocument;
    }

    /// <summary>
    /// This and the next three wrappers call the same-named method on the given manager, with n as
    /// the first argument; placement is decided there.
    /// </summary>
    public static XmlNode CreateFirst(this XmlNode n, melteno.Site.Managers.XmlManager xml, string name)
    {
        return xml.CreateFirst(n, name);
    }

    public static XmlNode CreateLast(this XmlNode n, melteno.Site.Managers.XmlManager xml, string name)
    {
        return xml.CreateLast(n, name);
    }

    public static XmlNode CreateBefore(this XmlNode n, melteno.Site.Managers.XmlManager xml, string name)
    {
        return xml.CreateBefore(n, name);
    }

    public static XmlNode CreateAfter(this XmlNode n, melteno.Site.Managers.XmlManager xml, string name)
    {
        return xml.CreateAfter(n, name);
    }

    /// <summary>
    /// The section is created by xml.Xml and appended to n, so xml.Xml must be n's owner document
    /// or AppendChild throws.
    /// </summary>
    public static XmlNode CreateCData(this XmlNode n, melteno.Site.Managers.XmlManager xml, string data)
    {
        return n.AppendChild(xml.Xml.CreateCDataSection(data));
    }

    /// <summary>
    /// Only direct children are searched, by exact, case-sensitive Name including any prefix. The
    /// first match wins, and null means no match.
    /// </summary>
    public static XmlNode ChildNode(this XmlNode n, string name)
    {
        if (n.HasChildNodes)
        {
            foreach (XmlNode c in n.ChildNodes)
            {
                if (c.Name == name)
                {
                    return c;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A node without a parent, such as a document or a detached node, has a null ParentNode, and
    /// this throws.
    /// </summary>
    public static void Remove(this XmlNode n)
    {
        n.ParentNode.RemoveChild(n);
    }

    /// <summary>
    /// Only a's name and value are read and a itself is never attached, so it may come from another
    /// document. A missing attribute is first created empty in n's owner document; the attribute
    /// now on n is returned.
    /// </summary>
    public static XmlAttribute AddAttribute(this XmlNode n, XmlAttribute a)
    {
        if (n.Attributes[a.Name] == null)
            n.Attributes.Append(n.OwnerD().CreateAttribute(a.Name));
        n.Attributes[a.Name].Value = a.Value;

        return n.Attributes[a.Name];
    }

    public static XmlAttribute AddAttribute(this XmlNode n, string name, string value)
    {
        if (n.Attributes[name] == null)
            n.Attributes.Append(n.OwnerD().CreateAttribute(name));
        n.Attributes[name].Value = value;

        return n.Attributes[name];
    }

    /// <summary>
    /// Writes n as a self-closing element with its attributes and drops all content. Values are
    /// escaped but names are not, so &lt;item id="a&amp;b"&gt;&lt;x/&gt;&lt;/item&gt; gives
    /// &lt;item id="a&amp;amp;b" /&gt;.
    /// </summary>
    public static string NoChildsString(this XmlNode n)
    {
        StringBuilder o = new StringBuilder();

        o.Append("<");
        o.Append(n.Name);
        foreach (XmlAttribute a in n.Attributes)
        {
            o.AppendFormat(" {0}=\"{1}\"", a.Name, System.Security.SecurityElement.Escape(a.Value));
        }
        o.Append(" />");
        return o.ToString();
    }

    /// <summary>
    /// The returned node is a new XmlDocument whose root is the childless copy, not an element of
    /// n's document.
    /// </summary>
    public static XmlNode NoChilds(this XmlNode n)
    {
        StringBuilder o = new StringBuilder();

        o.Append("<");
        o.Append(n.Name);
        foreach (XmlAttribute a in n.Attributes)
        {
            o.AppendFormat(" {0}=\"{1}\"", a.Name, System.Security.SecurityElement.Escape(a.Value));
        }
        o.Append(" />");

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(o.ToString());

        return doc;
    }
    #endregion

    #region Get XmlNode Content
    public static string GetValue(this XmlNode n)
    {
        return GetValue(n, false);
    }

    /// <summary>
    /// When n has children, only the first one is read: a leading element or comment gives null
    /// even if later text follows. A childless node uses InnerText. The text is trimmed and
    /// stripped of CRLF pairs at both ends, and text that is empty afterwards becomes null. For
    /// example, "\r\n Hi\r\nthere \r\n" becomes "Hi\r\nthere", or "Hi&lt;br /&gt;there" with
    /// replaceNewLine. Lone LF characters are kept.
    /// </summary>
    public static string GetValue(this XmlNode n, bool replaceNewLine)
    {
        XmlNode nn = n;
        string output = null;

        if (nn != null)
        {
            if (nn.HasChildNodes)
            {
                nn = nn.ChildNodes[0];
                if (nn.NodeType == XmlNodeType.CDATA)
                {
                    output = nn.InnerText;
                }
                else if (nn.NodeType == XmlNodeType.Text)
                {
                    output = nn.InnerText;
                }
            }
            else
            {
                output = nn.InnerText;
            }
        }
        if (!string.IsNullOrEmpty(output))
        {
            output = output.Trim();
            while (output.StartsWith("\r\n"))
            {
                output = output.Remove(0, 2);
            }
            while (output.EndsWith("\r\n"))
            {
                output = output.Remove(output.Length - 2, 2);
            }
            output = output.Trim();
            if (string.IsNullOrEmpty(output))
            {
                output = null;
            }
        }
        if ((output != null) && replaceNewLine)
        {
            output = output.Replace("\r\n", "<br />");
        }
        return output;
    }

    /// <summary>
    /// A missing attribute gives null, which the typed getters below pass straight to TryParse.
    /// </summary>
    public static string GetString(this XmlNode n, string attribute)
    {
        XmlAttribute a = n.Attributes[attribute];

        if (a == null) return null;

        else return a.Value;
    }

    /// <summary>
    /// A missing attribute and any text bool.TryParse rejects, such as "1", both give false, the
    /// same as "false".
    /// </summary>
    public static bool GetBool(this XmlNode n, string attribute)
    {
        XmlAttribute a = n.Attributes[attribute];

        bool b;

        if (a != null && bool.TryParse(a.Value, out b))
            return b;

        return false;
    }

    /// <summary>
    /// TryParse fails on null, so a missing, non-numeric or out-of-range value gives null. "12"
    /// gives 12, and "1.5" gives null. "3000000000" gives null here but parses in GetLong.
    /// </summary>
    public static int? GetInt(this XmlNode n, string attribute)
    {
        int i;
        if (int.TryParse(n.GetString(attribute), out i))
            return i;
        return null;
    }

    public static long? GetLong(this XmlNode n, string attribute)
    {
        long i;
        if (long.TryParse(n.GetString(attribute), out i))
            return i;
        return null;
    }

    /// <summary>
    /// Parsing uses the current culture, so the same text can give different dates, or null, on
    /// machines with different settings.
    /// </summary>
    public static DateTime? GetDateTime(this XmlNode n, string attribute)
    {
        DateTime i;
        if (DateTime.TryParse(n.GetString(attribute), out i))
            return i;
        return null;
    }
    #endregion

    #region ToXmlNode

    public static XmlNode ToXmlNode(this List<XmlNode> n, string name)
    {
        return n.ToXmlNode(name, true);
    }

    /// <summary>
    /// The list is written as "&lt;name&gt;…&lt;/name&gt;" and parsed again, so the result is a new
    /// XmlDocument holding copies; the listed nodes stay where they are. With recursive, each node
    /// keeps its full subtree through OuterXml; otherwise only its tag and attributes are kept.
    /// name is inserted unescaped and must be a valid XML name, or LoadXml throws XmlException.
    /// </summary>
    public static XmlNode ToXmlNode(this List<XmlNode> n, string name, bool recursive)
    {
        StringBuilder b = new StringBuilder();

        b.AppendFormat("<{0}>", name);

        foreach (XmlNode c in n)
        {
            if (recursive)
                b.AppendFormat("{0}", c.OuterXml);
            else
                b.Append(c.NoChildsString());
        }


        b.AppendFormat("</{0}>", name);

        XmlDocument o = new XmlDocument();
        o.LoadXml(b.ToString());

        return o;
    }

    public static XmlNode ToXmlNode(this System.Xml.XmlNodeList n, string name)
    {
        return n.ToXmlNode(name, true);
    }

    /// <summary>
    /// The nodes are collected into a List so that the List overload does the work. They are not
    /// moved out of their document.
    /// </summary>
    public static XmlNode ToXmlNode(this XmlNodeList n, string name, bool recursive)
    {
        List<XmlNode> x = new List<XmlNode>();
        foreach (XmlNode node in n)
        {
            x.Add(node);
        }

        return x.ToXmlNode(name, recursive);
    }
    #endregion

    /// <summary>
    /// dest is emptied of attributes and children and then rebuilt from src, so the copy can cross
    /// documents. Attributes are copied by name and value. Elements are recreated by name and
    /// filled recursively, CDATA is copied, and text is handled below. Comments, processing
    /// instructions and whitespace nodes are skipped. dest is returned.
    /// </summary>
    public static XmlNode Copy(this XmlNode src, XmlNode dest)
    {
        dest.Attributes.RemoveAll();
        dest.RemoveAll();

        if (src.Attributes != null)
        {
            foreach (XmlAttribute a in src.Attributes)
            {
                dest.AddAttribute(a.Name, a.Value);
            }
        }

        if (src.HasChildNodes)
        {
            foreach (XmlNode o in src.ChildNodes)
            {
                switch (o.NodeType)
                {
                    case XmlNodeType.Element:
                        // The element is appended first and then filled, so nested elements are
                        // created in dest's document.
                        o.Copy(dest.AppendChild(dest.OwnerD().CreateElement(o.Name)));
                        break;
                    case XmlNodeType.CDATA:
                        dest.AppendChild(dest.OwnerD().CreateCDataSection(o.Value));
                        break;
                    case XmlNodeType.Text:
                        try
                        {
                            // The text is HTML-encoded so markup characters become entities and
                            // InnerXml parses them as plain text, after the children already
                            // copied. Outside a web request HttpContext.Current is null, so the
                            // access throws and the text is appended as a CDATA section instead.
                            dest.InnerXml += System.Web.HttpContext.Current.Server.HtmlEncode(o.Value);
                        }
                        catch
                        {
                            dest.AppendChild(dest.OwnerD().CreateCDataSection(o.Value));
                        }
                        break;
                }
            }
        }
        else
        {
            // A childless element has a null Value, so it copies nothing here; only value-bearing
            // nodes such as text or attributes set dest.Value.
            if (!string.IsNullOrEmpty(src.Value))
                dest.Value = src.Value;
        }

        return dest;
    }

    /// <summary>
    /// Unlike Copy, dest is not cleared. Attributes from src overwrite or add to those on dest.
    /// Every element child of src is appended as a new element even if dest already has one with
    /// that name, so merging twice duplicates children. dest is returned.
    /// </summary>
    public static XmlNode Merge(this XmlNode src, XmlNode dest)
    {
        if (src.Attributes != null)
        {
            foreach (XmlAttribute a in src.Attributes)
            {
                if (dest.Attributes[a.Name] == null)
                    dest.AddAttribute(a.Name, a.Value);
                else
                    dest.Attributes[a.Name].Value = a.Value;
            }
        }

        if (src.HasChildNodes)
        {
            foreach (XmlNode o in src.ChildNodes)
            {
                switch (o.NodeType)
                {
                    case XmlNodeType.Element:

                        XmlNode c;
                        // A document creates the element itself, since it has no owner document. A
                        // document already holding a root element rejects a second one and throws.
                        if (dest.NodeType == XmlNodeType.Document)
                            c = dest.AppendChild(((XmlDocument)dest).CreateNode(XmlNodeType.Element, null, o.Name, null));
                        else
                            c = dest.AppendChild(dest.OwnerD().CreateElement(o.Name));

                        o.Merge(c);
                        break;
                    case XmlNodeType.CDATA:
                        // A CDATA child replaces every child dest holds, including children merged
                        // before it; dest's attributes stay.
                        while (dest.HasChildNodes)
                            dest.RemoveChild(dest.FirstChild);
                        dest.AppendChild(dest.OwnerD().CreateCDataSection(o.Value));
                        break;
                    case XmlNodeType.Text:
                        try
                        {
                            // Same encoding and fallback as in Copy. Inside a request the text is
                            // appended after dest's content; outside one it is appended as CDATA.
                            dest.InnerXml += System.Web.HttpContext.Current.Server.HtmlEncode(o.Value);
                        }
                        catch
                        {
                            dest.AppendChild(dest.OwnerD().CreateCDataSection(o.Value));
                        }
                        break;
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(src.Value))
                dest.Value = src.Value;
        }

        return dest;
    }
    #region IO


    /// <summary>
    /// Entries with the ReadOnly or Hidden attribute are left out, each checked on its own, so with
    /// AllDirectories a visible folder inside a hidden one is still listed. Any exception from the
    /// search is swallowed, so a missing or unreadable directory gives an empty list instead of an
    /// error.
    /// </summary>
    public static List<DirectoryInfo> GetVisibleDirectories(this DirectoryInfo directory, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        List<DirectoryInfo> dirs = new List<DirectoryInfo>();
        try
        {
            foreach (DirectoryInfo i in directory.GetDirectories(searchPattern, searchOption))
            {
                if ((i.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly && (i.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    dirs.Add(i);
                }
            }
        }
        catch { }
        return dirs;
    }

    /// <summary>
    /// Lists every top-level file, filtered the same way as the overload below.
    /// </summary>
    public static List<FileInfo> GetVisibleFiles(this DirectoryInfo directory)
    {
        return directory.GetVisibleFiles("*.*", SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Uses the same filter and the same swallowed exceptions as GetVisibleDirectories, so
    /// write-protected files never appear in the result.
    /// </summary>
    public static List<FileInfo> GetVisibleFiles(this DirectoryInfo directory, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        List<FileInfo> files = new List<FileInfo>();
        try
        {
            foreach (FileInfo i in directory.GetFiles(searchPattern, searchOption))
            {
                if ((i.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly && (i.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    files.Add(i);
                }
            }
        }
        catch { }
        return files;
    }

    /// <summary>
    /// Only the last extension is removed: "a.tar.gz" gives "a.tar", and "README" is unchanged.
    /// </summary>
    public static string NameWithoutExtension(this FileInfo i)
    {
        return i.Name.Substring(0, i.Name.Length - i.Extension.Length);
    }
    #endregion
}
