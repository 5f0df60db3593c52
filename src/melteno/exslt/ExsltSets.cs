/*
 * Set operations over XPath node sets, named after the EXSLT sets functions. Each method copies
 * its iterators into ExsltNodeList collections, then either answers a yes/no question or builds a
 * list that ExsltCommon turns back into an iterator. Membership uses ExsltNodeList.Contains,
 * except in distinct, which compares string values with ContainsValue. leading and trailing
 * instead compare document positions against one boundary node.
 */
using System.Xml;
using System.Xml.XPath;
namespace melteno.exslt
{
	public class ExsltSets
	{
        /// <summary>
        /// True when every node of nodeset1 is found in nodeset2; an empty nodeset1 gives true.
        /// </summary>
        public static bool subset(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            ExsltNodeList ns1 = new ExsltNodeList(nodeset1, true);
            ExsltNodeList ns2 = new ExsltNodeList(nodeset2, true);
            foreach (XPathNavigator nav in ns1)
            {
                if (!ns2.Contains(nav))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Keeps the nodes of nodeset1 that are not in nodeset2, in nodeset1's order.
        /// </summary>
        public static XPathNodeIterator difference(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            ExsltNodeList ns1 = new ExsltNodeList(nodeset1, true);
            ExsltNodeList ns2 = new ExsltNodeList(nodeset2);
            // Removing at i shifts the next node into slot i, so i is stepped back. With [a, b, c]
            // and b removed at i=1, c is checked at i=1 next.
            for (int i = 0; i < ns1.Count; i++)
            {
                XPathNavigator nav = ns1[i];
                if (ns2.Contains(nav))
                {
                    ns1.RemoveAt(i);
                    i--;
                }
            }
            return ExsltCommon.ExsltNodeListToXPathNodeIterator(ns1);
        }
        public static XPathNodeIterator distinct(XPathNodeIterator nodeset)
        {
            ExsltNodeList ns1 = new ExsltNodeList();
            // A null node set yields an empty iterator rather than an exception.
            if (nodeset == null)
                return ExsltCommon.ExsltNodeListToXPathNodeIterator(ns1);
            while (nodeset.MoveNext())
            {
                string value = nodeset.Current.Value;
                // Skip null values; the first node with an empty value is kept like any other
                if (value == null)
                    continue;
                // Keeps the first node for each distinct string value, in input order. Clone is
                // needed because the iterator's Current navigator moves on with the next MoveNext.
                if (!ns1.ContainsValue(value))
                    ns1.Add(nodeset.Current.Clone());
            }
            return ExsltCommon.ExsltNodeListToXPathNodeIterator(ns1);
        }
        /// <summary>
        /// True as soon as one node of nodeset1 is found in nodeset2; an empty input gives false.
        /// </summary>
        public static bool hassamenode(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            ExsltNodeList ns1 = new ExsltNodeList(nodeset1, true);
            ExsltNodeList ns2 = new ExsltNodeList(nodeset2, true);
            foreach (XPathNavigator nav in ns1)
            {
                if (ns2.Contains(nav))
                    return true;
            }
            return false;
        }
        public static XPathNodeIterator intersection(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            ExsltNodeList ns1 = new ExsltNodeList(nodeset1, true);
            ExsltNodeList ns2 = new ExsltNodeList(nodeset2);
            // Uses the same in-place removal as difference, but keeps only the nodes also found in
            // nodeset2.
            for (int i = 0; i < ns1.Count; i++)
            {
                XPathNavigator nav = ns1[i];
                if (!ns2.Contains(nav))
                {
                    ns1.RemoveAt(i);
                    i--;
                }
            }
            return ExsltCommon.ExsltNodeListToXPathNodeIterator(ns1);
        }
        public static XPathNodeIterator leading(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            XPathNavigator nav1 = null;
            // Only the first node nodeset2 yields is used as the boundary. An empty nodeset2
            // returns nodeset1 itself, unfiltered.
            if (nodeset2.MoveNext())
                nav1 = nodeset2.Current;
            else
                return nodeset1;
            ExsltNodeList res = new ExsltNodeList();
            while (nodeset1.MoveNext())
            {
                // Only Before is kept. The boundary node compares as Same, and nodes from another
                // document compare as Unknown, so neither is included.
                XmlNodeOrder order = nodeset1.Current.ComparePosition(nav1);
                if (order == XmlNodeOrder.Before)
                    res.Add(nodeset1.Current.Clone());
            }
            return ExsltCommon.ExsltNodeListToXPathNodeIterator(res);
        }
        public static XPathNodeIterator trailing(XPathNodeIterator nodeset1, XPathNodeIterator nodeset2)
        {
            XPathNavigator nav1 = null;
            if (nodeset2.MoveNext())
                nav1 = nodeset2.Current;
            else
                return nodeset1;
            ExsltNodeList res = new ExsltNodeList();
            while (nodeset1.MoveNext())
            {
                XmlNodeOrder order = nodeset1.Current.ComparePosition(nav1);
                // This mirrors leading: only nodes after the boundary are kept, and the boundary
                // itself is excluded.
                if (order == XmlNodeOrder.After)
                    res.Add(nodeset1.Current.Clone());
            }
            return ExsltCommon.ExsltNodeListToXPathNodeIterator(res);
        }
	}
}
