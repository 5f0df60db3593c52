/*
 * Reads the website id from the melteno.siteId app setting; returns null if the key is absent.
 */
namespace Melteno.Site
{
    using System.Configuration;

    public static class WebsiteId
    {
        public static string Get()
        {
            return ConfigurationManager.AppSettings["melteno.siteId"];
        }
    }
}
