using melteno.Site.Managers;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Melteno.Site.Helpers
{
    /// <summary>
    /// Regex-based clean-up of pasted HTML. The methods share the options IgnoreCase,
    /// ExplicitCapture and Singleline, so only named groups capture and . also matches new lines.
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Tag pattern <see cref="RegexOptions.IgnoreCase"/> <see cref="RegexOptions.ExplicitCapture"/> <see cref="RegexOptions.Singleline"/>
        /// </summary>
        /// <example>
        ///     +---- Closing slash
        ///     |
        /// </example>
        public static string TagPattern
        {
            get
            {
                // AttributePattern is embedded, so its named groups appear in matches of this
                // pattern. With ExplicitCapture the plain groups capture nothing.
                return String.Format("<(?<close>/)?\\s*(?<tagName>\\w+)(\\s+(?<attribute>{0}))*\\s*(?<selfclose>/)?>", AttributePattern);
            }
        }

        /// <summary>
        /// Attribute pattern <see cref="RegexOptions.IgnoreCase"/> <see cref="RegexOptions.ExplicitCapture"/> <see cref="RegexOptions.Singleline"/>
        /// </summary>
        public static string AttributePattern
        {
            get
            {
                // value is captured only for quoted values. An unquoted value is matched but not
                // captured, and the trailing \b lets a bare name such as disabled match.
                return "(?<attributeName>[:-_a-z0-9]+)(\\s*=\\s*(\"(?<value>.*?)\"|'(?<value>.*?)'|[^\\s\"'/>]+)|\\b)";
            }
        }

        /// <summary>
        /// Namespace pattern <see cref="RegexOptions.IgnoreCase"/> <see cref="RegexOptions.ExplicitCapture"/> <see cref="RegexOptions.Singleline"/>
        /// </summary>
        public static string NamespacePattern
        {
            get
            {
                return @"xmlns:(?<namespace>[-_a-zA-Z0-9]+)";
            }
        }

        /// <summary>
        /// Removes all markups that is not accepted in <paramref name="allowedMarkup"/>
        /// Removes the style attribute if <paramref name="useDefaultMarkup"/> is true and style is not accepted by <paramref name="allowedMarkup"/>
        /// Optional the default style attributes <code>font-weight:bold|font-style:italic|text-decoration:underline</code> is accepted for replacement
        /// </summary>
        /// <param name="htmlText"></param>
        /// <param name="allowedMarkup"></param>
        /// <param name="styles"></param>
        /// <param name="useDefaultMarkup"></param>
        /// <param name="replaceParagraph"></param>
        /// <example>
        /// allowedMarkup:
        ///        +--------------- open markup
        ///        |        +------ close markup
        ///        v        v
        /// <code>
        /// <allow>
        ///     <b replace="strong"></b>
        ///     <i replace="em"></i>
        ///     <u><class /> - (can have class attribute)</u>
        ///     <strong><class />
        ///     <em><class />
        ///     <ul><class />
        ///     <ol><class />
        ///     <li><class />
        ///     <br><class />
        ///     <p></p>
        ///     <a><class /><href /><target /><alt />
        /// </allow>
        /// </code>
        /// styles:
        ///         +--------------------------------------------------------------------------- style name
        ///         |           +------------------------------------------------------------- element
        ///         |           |          +------------------------------------------------- class attribute 0..1
        ///         |           |          |         +------------------------------------- style attribute 0..1
        ///         |           |          |         |         +--------------------------- $ / <>
        ///         |           |          |         |         |        +------------------ 1..N allowed css attributes
        ///         |           |          |         |         |        |
        ///         v           v          v         v         v        v
        /// <code>
        /// <styles>
        ///     <style name="h1" element="h1" class="RedText" style="font-size:$12;font-weight:bold" />
        ///     <style name="h2" element="h2" class="BlueText" style="font-size:$12;font-weight:bold" />
        ///     <style name="p" element="p" style="font-size:$12;font-weight:<bold|normal>" />
        ///     <style name="orange_bold" element="em" class="Orange" style="font-weight:<bold>" />
        /// </styles>
        /// </code>
        /// Example output using all arguments.
        /// allowedMarkup:
        /// <code>
        /// <allow>
        ///     <b replace="strong"></b>
        ///     <i replace="em" />
        ///     <u><class /></u>
        ///     <strong><class />
        ///     <em><class />
        ///     <ul><class />
        ///     <ol><class />
        ///     <li><class />
        ///     <br></br>
        ///     <p></p>
        ///     <a><class /><href /><target /><alt />
        ///     <h1 class><class />
        ///     <h2 class><class />
        ///     <p><class />
        ///     <em><class />
        /// </allow>
        /// </code>
        /// </example>
        /// <returns>XML structured document</returns>
        public static string RemoveMarkup(string htmlText, XmlDocument allowedMarkup, XmlDocument styles, bool useDefaultMarkup, bool replaceParagraph)
        {
            // Validate/Create allowedMarkup
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The allow list is rebuilt on every call: defaults, then style elements, then the
            // caller's entries. Lookups below use SelectSingleNode, which returns the first match,
            // so when a tag is listed twice the earlier entry decides its attributes.
            sb.Append("<allow>");

            if (useDefaultMarkup)
            {
                sb.Append("<strong><class /></strong>");
                sb.Append("<b replace=\"strong\"></b>");
                sb.Append("<u><class /></u>");
                sb.Append("<em><class /></em>");
                sb.Append("<i replace=\"em\" />");
                sb.Append("<ul><class /></ul>");
                sb.Append("<ol><class /></ol>");
                sb.Append("<li><class /></li>");
                sb.Append("<br><class /></br>");
                sb.Append("<a><class /><href /><target /><alt /></a>");
                sb.Append("<p></p>");
            }

            // Add all legal styles to allowedMarkup
            if (styles != null)
            {
                // Each style's element is allowed, with the class attribute only when the style
                // gives a class.
                foreach (XmlNode node in new XmlManager(styles).GetNodeList("styles/style"))
                    sb.AppendFormat("<{0}>{1}</{0}>", node.GetString("element"), String.IsNullOrEmpty(node.GetString("class")) ? "" : "<class />");
            }

            // Add all legal user specified markups
            if (allowedMarkup != null)
            {
                // Copies the children of the first element whatever its name, so the root of the
                // caller's document may be called anything.
                foreach (XmlNode node in new XmlManager(allowedMarkup).GetNodeList("child::*[1]/child::*"))
                    sb.Append(node.OuterXml);
            }

            sb.Append("</allow>");

            // Create/validate saveMarkup Xml Document
            allowedMarkup = new XmlDocument();
            // LoadXml throws if an element value taken from the styles is not a valid XML name.
            allowedMarkup.LoadXml(sb.ToString());

            // Common RegEx options
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline;

            // Every <br> without a slash becomes a bare <br/>, dropping its attributes: <br
            // class="x"> turns into <br/>.
            htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, @"<br[^/>]*>", "<br/>", options);
            htmlText = htmlText.Replace("&nbsp;", " ");
            // Only the platform new line is replaced. On Windows that is CR LF, so a lone LF stays
            // in the text.
            htmlText = htmlText.Replace(Environment.NewLine, " ");

            // Repair comes first. It lower-cases tag and attribute names, writes quoted values in
            // double quotes and closes open tags, which the rewriting below depends on. Attributes
            // without a quoted value do not survive it.
            htmlText = RepairMarkup(htmlText);

            htmlText = htmlText.Trim();

            if (allowedMarkup != null)
            {
                // Replace user specified tags
                foreach (XmlNode node in allowedMarkup.SelectNodes("/child::*[1]/child::*[@replace]"))
                {
                    // Only bare tags are renamed: <b>, </b> and <b/>. A tag carrying attributes,
                    // such as <b class="x">, keeps its name.
                    string searchFor = "<" + node.Name + "\\s*>";
                    string replacement = "<" + node.Attributes["replace"].Value + ">";
                    htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, searchFor, replacement, options);

                    searchFor = "</" + node.Name + "\\s*>";
                    replacement = "</" + node.Attributes["replace"].Value + ">";
                    htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, searchFor, replacement, options);

                    searchFor = "<" + node.Name + "\\s*/>";
                    replacement = "<" + node.Attributes["replace"].Value + "/>";
                    htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, searchFor, replacement, options);
                }
            }

            StringBuilder text = new StringBuilder(htmlText);

            Dictionary<string, string> styleAttributeReplaces = new Dictionary<string, string>();
            styleAttributeReplaces.Add(@"\s*font-weight\s*:\s*bold\s*;?\s*", "strong");
            styleAttributeReplaces.Add(@"\s*font-style\s*:\s*italic\s*;?\s*", "em");
            styleAttributeReplaces.Add(@"\s*text-decoration\s*:\s*underline\s*;?\s*", "u");

            // Turns bold, italic and underline declarations in a double-quoted style attribute
            // into elements wrapped outside the tag. For example, <span
            // style="font-weight:bold;color:red">x</span> becomes <strong><span
            // style="color:red">x</span></strong>. Tags ending in /> never match this pattern, so
            // only tags that get a closing tag take part.
            Regex regex = new Regex("<(?<close>/?)(\\w+)((?<attribute>\\s+(\\w+)(\\s*=\\s*(\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)>", options);
            // Every opening tag pushes its closing wrappers, even an empty string, and every
            // closing tag pops one, so the stack mirrors the nesting. This relies on the balanced
            // markup RepairMarkup produces. A closing tag with nothing open makes Pop throw.
            Stack<string> replacementEndings = new Stack<string>();
            Match match = regex.Match(text.ToString(), 0);
            while (match.Success)
            {
                int position = match.Index;
                if (match.Groups["close"].Value != "/")
                {
                    int styleRemovedLength = 0;
                    string replacementStart = "";
                    string replacementEnding = "";
                    foreach (Capture attribute in match.Groups["attribute"].Captures)
                    {
                        // Only a non-empty, double-quoted style value is considered.
                        Match styleMatch = Regex.Match(attribute.Value, "^\\s*style\\s*=\\s*(?<attributeValue>\".+?\")\\s*$", options);
                        if (styleMatch.Success)
                        {
                            string styleAttribute = styleMatch.Groups["attributeValue"].Value;
                            foreach (KeyValuePair<string, string> replace in styleAttributeReplaces)
                            {
                                Match replaceMatch = Regex.Match(styleAttribute, replace.Key, options);
                                if (replaceMatch.Success)
                                {
                                    styleAttribute = styleAttribute.Replace(replaceMatch.Value, "");
                                    styleRemovedLength += replaceMatch.Length;
                                    replacementStart += String.Format("<{0}>", replace.Value);
                                    replacementEnding = String.Format("</{0}>", replace.Value) + replacementEnding;
                                }
                            }
                            if (styleRemovedLength > 0)
                            {
                                // Capture indexes are positions in the whole text, so adding the
                                // group's index inside the attribute gives the absolute start of
                                // the quoted value. This runs before the insert below, which would
                                // shift those positions.
                                text.Replace(styleMatch.Groups["attributeValue"].Value, styleAttribute, attribute.Index + styleMatch.Groups["attributeValue"].Index, styleMatch.Groups["attributeValue"].Length);
                            }
                        }
                    }
                    if (replacementStart.Length > 0)
                    {
                        text.Insert(match.Index, replacementStart);
                    }
                    replacementEndings.Push(replacementEnding);
                    // Moves past the rewritten tag. For example, a 40 character tag that lost 17
                    // characters of style and gained an 8 character <strong> in front ends 31
                    // characters after its old start.
                    position += match.Length + replacementStart.Length - styleRemovedLength;
                }
                else
                {
                    string replacementEnding = replacementEndings.Pop();
                    if (replacementEnding.Length > 0)
                    {
                        // position still points at the closing tag, so the wrappers go right after
                        // it. They close in reverse order of opening because each ending was put
                        // in front of the previous one.
                        text.Insert(position + match.Length, replacementEnding);
                    }
                    position += match.Length + replacementEnding.Length;
                }
                match = regex.Match(text.ToString(), position);
            }

            if (replaceParagraph)
            {
                // Each <p> opening tag is dropped and its closing tag becomes a br carrying those
                // of the p's attributes that the allow list permits on br. With the default list,
                // <p class="a" id="b">x</p> becomes x<br class="a" />.
                regex = new Regex("<(?<close>/?)(?<tagName>p)((?<attribute>\\s+(\\w+)(\\s*=\\s*(\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)>", options);
                replacementEndings = new Stack<string>();
                match = regex.Match(text.ToString(), 0);
                while (match.Success)
                {
                    int position = match.Index;
                    if (match.Groups["close"].Value != "/")
                    {
                        string replacementEnding = "";
                        XmlNode brNode = allowedMarkup.SelectSingleNode("/child::*/br");
                        if (brNode != null)
                        {
                            foreach (Capture attribute in match.Groups["attribute"].Captures)
                            {
                                foreach (XmlNode attrNode in brNode.ChildNodes)
                                {
                                    string currentAttr = Regex.Match(attribute.Value, "\\s+(?<attributeName>\\w+)(\\s*=\\s*(\".*?\"|'.*?'|[^'\">\\s]+))?", options).Groups["attributeName"].Value;
                                    if (String.Compare(currentAttr, attrNode.Name, true) == 0)
                                    {
                                        replacementEnding += attribute.Value.Trim() + " ";
                                        break;
                                    }
                                }
                            }
                        }
                        // The text shrinks at position, so the next search starts at the same
                        // index.
                        text.Remove(position, match.Length);
                        replacementEndings.Push(replacementEnding);
                    }
                    else
                    {
                        string replacement = String.Format("<br {0}/>", replacementEndings.Pop());
                        text.Replace(match.Value, replacement, position, match.Length);
                        position += match.Length;
                    }
                    match = regex.Match(text.ToString(), position);
                }
            }

            string commentRegex = "<!--.*?-->";
            text = new StringBuilder(Regex.Replace(text.ToString(), commentRegex, "", options));

            // Remove all non legal tags and empty tags from the text
            // A tag name starts with a letter, so text such as <2 and 3> is no tag.
            string tagRegex = "<(?<close>/?)(?<tagName>(?<namespace>\\w+[:])?[^\\W\\d]\\w*)((?<attribute>\\s+(\\w|-)+(\\s*=\\s*(\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)(?<selfclose>/?)>";
            Regex tagEx = new Regex(tagRegex, options);
            // A tag that the pattern cannot parse whole, such as <font data.size=2>, is removed with
            // its attributes, so nothing passes the allow list unchecked.
            text = new StringBuilder(Regex.Replace(text.ToString(), "</?[a-z](\"[^\"]*\"|'[^']*'|[^'\">])*>", m => tagEx.Match(m.Value).Length == m.Length ? m.Value : "", options));
            Stack<string> emptyTags = new Stack<string>();
            Match tagMatch = tagEx.Match(text.ToString(), 0);
            while (tagMatch.Success)
            {
                int position = tagMatch.Index;
                string tagName = tagMatch.Groups["tagName"].Value;

                // If tag is opening tag
                if (tagMatch.Groups["close"].Value != "/")
                {
                    bool removeTag = true;
                    int removedLength = 0;
                    XmlNode node = null;
                    bool hasNamespace = !String.IsNullOrEmpty(tagMatch.Groups["namespace"].Value);
                    if (allowedMarkup != null && !hasNamespace)
                        node = allowedMarkup.SelectSingleNode(String.Format("/child::*/{0}", tagName.ToLower()));

                    if (node != null && !hasNamespace)
                    {
                        removeTag = false;
                        foreach (Capture attribute in tagMatch.Groups["attribute"].Captures)
                        {
                            bool removeAttribute = true;
                            string currentAttr = Regex.Match(attribute.Value, "\\s+(?<attributeName>\\w+)(\\s*=\\s*(\".*?\"|'.*?'|[^'\">\\s]+))?", options).Groups["attributeName"].Value;
                            if (node != null)
                                foreach (XmlNode attrNode in node.ChildNodes)
                                {
                                    if (String.Compare(currentAttr, attrNode.Name, true) == 0)
                                    {
                                        removeAttribute = false;
                                        break;
                                    }
                                }

                            if (removeAttribute)
                            {
                                // Attribute indexes predate the removals in this tag, so the
                                // length already removed is subtracted.
                                text.Remove(attribute.Index - removedLength, attribute.Length);
                                removedLength += attribute.Length;
                            }
                        }
                    }

                    // If replacing paragraphs, keep all <br> tags, the <p> tags have been replaced with them
                    if ((tagName.ToLower() == "br") && replaceParagraph)
                    {
                        removeTag = false;
                    }

                    if (removeTag)
                    {
                        text.Remove(position, tagMatch.Length);
                        // A removed opening tag that is not self-closing pushes its name, so the
                        // matching closing tag is removed as well and only the content stays:
                        // <span>x</span> gives x.
                        if (tagMatch.Groups["selfclose"].Value != "/")
                            // If not closed with self close remember to remove the closing tag
                            emptyTags.Push(tagName);
                    }
                    else
                    {
                        position += tagMatch.Length - removedLength;
                    }
                }
                else
                {
                    bool removeEnding = false;
                    // If closing tag remove if empty tag
                    if (emptyTags.Count > 0 && String.Compare(tagName, emptyTags.Peek(), true) == 0)
                        removeEnding = true;
                    // Only the top of the stack is compared, so removed elements have to close in
                    // the order they opened.
                    if (removeEnding)
                    {
                        text.Remove(position, tagMatch.Length);
                        emptyTags.Pop();
                    }
                    else
                    {
                        position += tagMatch.Length;
                    }
                }
                tagMatch = tagEx.Match(text.ToString(), position);
            }

            return text.ToString().Trim();
        }

        /// <summary>
        /// Validates html markup.
        /// <br />- All opening tags must have a closing tag <code>(&lt;div&gt;content&lt;/div&gt;)</code>
        /// <br />- All self closing tags are accepted and preserved <code>(&lt;div/&gt; or &lt;div&gt;&lt;/div&gt;)</code>
        /// <br />- Tags in the htmlText will be closed [ <code>&lt;div&gt;&lt;div&gt;content returns &lt;div&gt;&lt;div&gt;content&lt;/div&gt;&lt;/div&gt;</code> ]
        /// </summary>
        /// <param name="htmlText"></param>
        /// <returns>Well formed html markup</returns>
        public static string RepairMarkup(string htmlText)
        {
            // Void elements are written self-closed and never pushed.
            List<string> selfClosingTags = new List<string>{
                { "area" },
                { "base" },
                { "basefont" },
                { "br" },
                { "col" },
                { "frame" },
                { "hr" },
                { "img" },
                { "input" },
                { "link" },
                { "meta" },
                { "param" }
            };
            List<string> namespaces = new List<string>();
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline;
            string attributeNamePattern = @"(?<attributeName>[-_a-z0-9]+|xmlns:(?<namespace>[-_a-z0-9]+))";
            string attributeValuePattern = @"(""(?<attributeValue>.*?)""|'(?<attributeValue>.*?)')";

            string attributePattern = @"[:-_a-z0-9]+\s*=\s*[^\s""'/>]+|(xmlns|xml:[-_a-z0-9]+)\s*=\s*("".*?""|'.*?')|[:-_a-z0-9]+";
            // Only name="value" and name='value' pairs are captured as attributeName and
            // attributeValue. Bare names, unquoted values, xmlns="..." and xml: attributes still
            // match so the tag parses, but they are not written out.
            attributePattern = String.Format(@"{0}|(?<attribute>{1}\s*=\s*{2})", attributePattern, attributeNamePattern, attributeValuePattern);

            //   +------- Closing slash 
            //   |
            // <(?<closing>/)?\s*(?<tagName[a-z0-9]+)(\s+({attributePattern}))*/?>

            // A tag name starts with a letter, so text such as <2 and 3> stays text.
            Regex tagRegex = new Regex(String.Format(@"<(?<closing>/)?\s*(?<tagName>(?<tagNamespace>\w+):[-0-9a-z]+|[^\W\d]\w*)(\s+({0}))*\s*(?<selfclosing>/)?(?<end>>)", attributePattern), options);
            // A candidate holds no other <, so a literal < before a tag stays text.
            Regex regex = new Regex(@"<(""[^""]*""|'[^']*'|[^<>""'])+>", options);
            Stack<string> tags = new Stack<string>();
            int position = 0;
            StringBuilder sb = new StringBuilder(htmlText.Length);
            for (Match match = regex.Match(htmlText); match.Success; match = match.NextMatch())
            {
                Match tagMatch = tagRegex.Match(match.Value);
                if (tagMatch.Success)
                {
                    foreach (Capture c in tagMatch.Groups["namespace"].Captures)
                        namespaces.Add(c.Value);

                    // A prefixed tag is handled only if its prefix was declared by an xmlns:
                    // attribute earlier in the text or in the same tag. Only then is the text before
                    // it written and position moved on; otherwise, as when the tag does not parse at
                    // all, the text and the raw tag are copied once, with the following text.
                    if (!tagMatch.Groups["tagNamespace"].Success || namespaces.Contains(tagMatch.Groups["tagNamespace"].Value))
                    {
                        sb.Append(htmlText, position, match.Index - position);
                        string tagName = tagMatch.Groups["tagName"].Value.ToLower();
                        if (!tagMatch.Groups["closing"].Success)
                        {
                            sb.Append('<');
                            sb.Append(tagName);

                            int index = 0;
                            foreach (Capture c in tagMatch.Groups["attributeName"].Captures)
                            {
                                // Names and values come in pairs from the same alternative, so the
                                // nth value belongs to the nth name.
                                sb.AppendFormat(" {0}=\"{1}\"", c.Value.ToLower(), tagMatch.Groups["attributeValue"].Captures[index]);
                                index++;
                            }

                            if (!tagMatch.Groups["selfclosing"].Success)
                            {
                                if (selfClosingTags.Contains(tagName))
                                    sb.Append('/');
                                else
                                    tags.Push(tagName);
                            }
                            else
                                sb.Append('/');

                            sb.Append('>');
                        }
                        else
                        {
                            bool removeEnding = true;

                            // A closing tag that matches anything open on the stack first closes
                            // every tag opened after it: <b><i>x</b> becomes <b><i>x</i></b>.
                            if (tags.Count > 0 && tags.Contains(tagName))
                            {
                                removeEnding = false;
                                while (tags.Peek() != tagName)
                                    sb.Append(String.Format("</{0}>", tags.Pop()));

                                tags.Pop();
                            }

                            // A closing tag with nothing open becomes an empty pair, so a lone
                            // </div> gives <div></div>. For a void element it is dropped.
                            if (removeEnding)
                            {
                                if (!selfClosingTags.Contains(tagName))
                                    sb.AppendFormat("<{0}></{0}>", tagName);
                            }
                            else
                                sb.AppendFormat("</{0}>", tagName);
                        }
                        position = match.Index + match.Length;
                    }
                }
            }
            sb.Append(htmlText, position, htmlText.Length - position);

            // Whatever is still open is closed at the end, innermost first: <div><p>x gives
            // <div><p>x</p></div>.
            while (tags.Count > 0)
                sb.AppendFormat("</{0}>", tags.Pop());

            return sb.ToString();
        }

        /// <summary>
        /// Converts html to xml, preserving all markups <br />
        /// Runs the following on <paramref name="text"/>: <br />
        /// <see cref="RepairMarkup"/><code><br />    </code>
        /// <see cref="ReplaceHtmlEntities"/><code><br />    </code>
        /// <see cref="RemoveComments"/><code><br />    </code>
        /// <see cref="RemoveDocType"/>
        /// </summary>
        /// <param name="text"></param>
        /// <see cref="HtmlToXml"/>
        /// <returns></returns>
        public static string HtmlToXml(string text)
        {
            // Doctype and comments go first because RepairMarkup would otherwise find tag-like
            // text inside a comment, such as <!-- <div> -->, and treat it as a real tag.
            text = RemoveDocType(text);
            text = RemoveComments(text);
            text = ReplaceHtmlEntities(text);
            text = RepairMarkup(text);
            return text;
        }

        /// <summary>
        /// Removes the document type tag <code>&lt;!DOCTYPE&gt;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveDocType(string text)
        {
            const string regex = @"<!DOCTYPE[^>]*>";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }

        /// <summary>
        /// Removes the comments tag <code>&lt;!-- --&gt;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveComments(string text)
        {
            const string regex = @"<!--.*?-->";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }

        /// <summary>
        /// Removes the head tag <code>&lt;head&gt;content...&lt;/head&gt;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveHeadElement(string text)
        {
            const string regex = @"<head.*?head>";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }

        /// <summary>
        /// Removes tags not accepted by xml <code>&lt;?xml...&gt;&lt;?rss...&gt;&lt;?m:...&gt;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveUnwantedTags(string text)
        {
            const string regex = @"<\?[^>]*>";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }
        /// <summary>
        /// Removes tags with namespace <code>&lt;w:t&gt;&lt;/w:t&gt;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveNamespaceTags(string text)
        {
            // Drops prefixed opening and closing tags but keeps what is between them: <w:t>x</w:t>
            // becomes x.
            const string regex = @"</?\s*\w+[:]\w+[^>]*>";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }

        /// <summary>
        /// Removes the Xml Name Space <code>xmlns="N"</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveNamespaces(string text)
        {
            // Only a default namespace in double quotes is removed. Prefixed declarations such as
            // xmlns:w stay.
            const string regex = @"\s+xmlns=""[^""]*""";
            return Regex.Replace(text, regex, String.Empty, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        }

        /// <summary>
        /// Replaces unwanted html entities in xml<code>&auml;</code> > <code>&amp;#x00E4;</code>
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ReplaceHtmlEntities(string text)
        {
            StringBuilder sb = new StringBuilder(text);            
            // Only named references match, and numeric ones such as &#x00E4; are left alone. Each
            // named reference becomes a four-digit hex reference of its first decoded character,
            // so &amp; gives &#x0026;.
            Regex regex = new Regex("&[a-z][a-z0-9]+;", RegexOptions.IgnoreCase);
            int offset = 0;
            for (Match match = regex.Match(text); match.Success; match = match.NextMatch())
            {
                char ch = System.Web.HttpUtility.HtmlDecode(match.Value)[0];
                string replacement = "&#x" + ((int)ch).ToString("X4") + ";";
                sb.Replace(match.Value, replacement, match.Index + offset, match.Length);
                // Later match indexes refer to the original text, and offset adds the growth so
                // far. &auml; (6 characters) becoming &#x00E4; (8) adds 2.
                offset += replacement.Length - match.Length;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces html entities <code>&amp;#x00E4;</code> > <code>&auml;</code> 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string DecodeHtmlEntities(string text)
        {
            StringBuilder sb = new StringBuilder(text);
           
            // Only named references are decoded, so &auml; gives ä. Numeric ones such as &#x00E4;
            // do not match and stay as they are.
            Regex regex = new Regex("&[a-z][a-z0-9]+;", RegexOptions.IgnoreCase);
            int offset = 0;
            for (Match match = regex.Match(text); match.Success; match = match.NextMatch())
            {
                string replacement = System.Web.HttpUtility.HtmlDecode(match.Value);
                sb.Replace(match.Value, replacement, match.Index + offset, match.Length);
                offset += replacement.Length - match.Length;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes unwanted attributes from HTML document
        /// </summary>
        /// <param name="htmlText"></param>
        /// <returns></returns>
        public static string RemoveUnwantedAttributes(string htmlText)
        {
            StringBuilder sb = new StringBuilder(htmlText);
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline;
            // Matches attributes that are a bare name or whose value holds no quote character,
            // such as disabled or width=5, and these are removed. Quoted attributes are kept, the
            // whitespace before a removed attribute stays, and tags TagPattern cannot match are
            // left untouched.
            string attributePattern = "^[-_:a-zA-Z0-9]+(\\s*=[^\"']+$|$)";
            Regex itemRegex = new Regex(TagPattern, options);
            Regex regex = new Regex("<[^>]+>", options);
            int markupRemoved = 0;
            for (Match match = regex.Match(htmlText); match.Success; match = match.NextMatch())
            {
                foreach (Capture c in itemRegex.Match(match.Value).Groups["attribute"].Captures)
                {
                    if (Regex.Match(c.Value, attributePattern).Success)
                    {
                        // c.Index is relative to the tag, so the tag's start, less what was
                        // already removed, makes it absolute in sb.
                        sb.Remove((match.Index - markupRemoved) + c.Index, c.Length);
                        markupRemoved += c.Length;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
