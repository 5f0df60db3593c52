using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;

namespace melteno.site.UI
{
    public class Global : HttpApplication
    {
        protected virtual void Application_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;

            // Requests for files that exist on disk are served unchanged.
            if (File.Exists(Server.MapPath(context.Request.Path)))
                return;

            // RemapRewrittenUrl
            if (Page.IsUrlRewritingActive)
            {
                RemapRewrittenUrl(context);
            }
        }

        #region UrlRewriting

        private void RemapRewrittenUrl(HttpContext context)
        {
            try
            {
                string path = context.Request.Path.Substring(context.Request.ApplicationPath.Length);
                // Nothing was stripped, so the request is left as it is.
                if (path == context.Request.Path)
                    return;

                // Only .aspx requests are rewritten; handlers such as Text.axd are left as they are.
                if (!path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                    return;

                int i = 0;
                // Drops the 5-character extension ".aspx". For example, "/about.aspx" gives
                // i=1 and l=5, so name is "about". Paths in subfolders keep their slashes, as in
                // "news/item".
                int l = path.Length - 5;
                if (path.StartsWith("/"))
                {
                    i++;
                    l--;
                }

                string name = path.Substring(i, l);
                StringBuilder query = new StringBuilder();
                foreach (string key in context.Request.QueryString.Keys)
                {
                    // Query values equal to "default" in any case are left out. The others are
                    // passed on URL-encoded, so a value such as a&id=x stays one value.
                    if (context.Request.QueryString[key].ToLower() != "default")
                        query.AppendFormat("&{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(context.Request.QueryString[key]));
                }

                // Passing true also rebases the client path for relative links.
                context.RewritePath(string.Format("{0}/Default.aspx?id=pages/{1}{2}", context.Request.ApplicationPath, name, query), true);
            }
            catch
            {
            }
        }

        #endregion

        #region OLD

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changes only the request's cookie collection, so the value is seen later in this request
        /// but is not sent to the browser.
        /// </summary>
        private void UpdateCookie(string cookie_name, string cookie_value)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies.Get(cookie_name);
            if (cookie == null)
            {
                cookie = new HttpCookie(cookie_name);
                HttpContext.Current.Request.Cookies.Add(cookie);
            }
            cookie.Value = cookie_value;
            HttpContext.Current.Request.Cookies.Set(cookie);
        }

        #endregion
    }
}
