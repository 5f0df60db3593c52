/*
 * Converts a page tree into an XDocument whose "pages" root carries the tree's lastId and one
 * "wxp" element per node. The elements are built recursively, so child nodes become child elements
 * of their parent. Each node's page-field values are added as extra attributes, except "url".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using melteno.sdk.Models;
using PageTreeNodeDto = melteno.sdk.Models.PageTreeNodeDto;

namespace Melteno.Site.ConvertToXml.Converters.PageTree
{
    public class PageTreeToXmlConverterImp : PageTreeToXmlConverter
    {
        public XDocument Convert(melteno.sdk.Models.PageTreeDto pageTree)
        {
            var xDoc = new XDocument();
            // A null tree still yields a root, with lastId 0 and no children.
            var root = new XElement("pages", new XAttribute("lastId", pageTree?.LastId ?? 0));

            if (pageTree?.Nodes != null)
            {
                var elements = CreateWxps(pageTree.Nodes);
                root.Add(elements);
            }

            xDoc.Add(root);

            return xDoc;
        }

        private IEnumerable<XElement> CreateWxps(IEnumerable<PageTreeNodeDto> nodes)
        {
            var elements = new List<XElement>();

            foreach (var node in nodes)
            {
                var element = CreateWxp(node);
                elements.Add(element);
            }

            // XElement.Add flattens this sequence, so each node's element is added as a sibling.
            return elements.ToArray();
        }

        private XElement CreateWxp(PageTreeNodeDto pageTreeNode)
        {
            var result = new XElement("wxp",
                new XAttribute("id", pageTreeNode.PageId),
                new XAttribute("name", pageTreeNode.Name),
                new XAttribute("type", pageTreeNode.Type),
                new XAttribute("path", "pages/" + pageTreeNode.Slug),
                new XAttribute("url", pageTreeNode.Url)
            );

            if (pageTreeNode.IncludesPageFieldValues != null)
            {
                //skip url, as it's present already above
                foreach (var pageFieldEnabled in pageTreeNode.IncludesPageFieldValues.Where(x => x.Key != "url"))
                {
                    // A key that repeats an attribute already on the element, such as "id" or
                    // "name", makes Add throw; a null value is written as an empty string.
                    result.Add(new XAttribute(pageFieldEnabled.Key, pageFieldEnabled.Value ?? string.Empty));
                }
            }

            if (pageTreeNode.ChildNodes == null) return result;

            var children = CreateWxps(pageTreeNode.ChildNodes);

            result.Add(children);

            return result;
        }
    }
}
