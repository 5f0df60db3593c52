/*
 * Creates a new W4uapi client from the melteno.apiUrl app setting; callers dispose each one.
 */
namespace Melteno.Site
{
    using System;
    using System.Configuration;
    using melteno.sdk;

    public static class MeltenoClient
    {
        public static W4uapi Get()
        {
            return new W4uapi(new Uri(ConfigurationManager.AppSettings["melteno.apiUrl"]));
        }
    }
}
