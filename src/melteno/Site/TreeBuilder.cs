/*
 * Fetches the configured website's page tree with a short-lived client and converts it to XML in a
 * new XmlManager, finishing the conversion before the client is disposed.
 */
namespace Melteno.Site
{
    using System;
    using Melteno.Site.ConvertToXml.Converters.PageTree;
    using melteno.Site.Managers;
    using melteno.sdk;
    using melteno.sdk.Models;

    public static class TreeBuilder
    {
        public static XmlManager Build()
        {
            using (var client = MeltenoClient.Get())
            {
                var tree = client.WebsitePageTree.Get(WebsiteId.Get());

                var treeToXmlConverter = new PageTreeToXmlConverterImp();

                return new XmlManager(treeToXmlConverter.Convert(tree).ToString());
            }
        }
    }
}
