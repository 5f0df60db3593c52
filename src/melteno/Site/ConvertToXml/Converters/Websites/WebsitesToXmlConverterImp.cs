/*
 * Produces an XDocument with a "websites" root and one "website" element per site, with child
 * elements for its fields in a fixed order. CreatedOn uses the invariant culture and stays empty
 * when it is null.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;
using System.Globalization;

namespace Melteno.Site.ConvertToXml.Converters.Websites
{
    public class WebsitesToXmlConverterImp : WebsitesToXmlConverter
    {
        public XDocument Convert(IEnumerable<WebsiteDto> sites)
        {
            var xDoc = new XDocument();
            var root = new XElement("websites");

            // A null sites sequence throws here, while an empty one gives an empty root.
            foreach (var site in sites)
            {
                root.Add(CreateSiteXml(site));
            }

            xDoc.Add(root);

            return xDoc;
        }

        private static XElement CreateSiteXml(WebsiteDto site)
        {
            return new XElement("website",
                new XElement("Id", site.Id),
                new XElement("Name", site.Name),
                new XElement("Url", site.Url),
                new XElement("ImageKey", site.ImageKey),
                new XElement("IsDeleted", site.IsDeleted),
                new XElement("CreatedOn", site.CreatedOn?.ToString(CultureInfo.InvariantCulture))
            );
        }
    }
}
