/*
 * Reads and writes cookies through the current HTTP context. Set adds the cookie to the response
 * and also to the request collection, so a Get later in the same request sees it. Delete
 * overwrites it with an expiry already past and removes it from the request.
 */
using System;
using System.Web;

namespace Melteno.Site.Helpers {
	public class CookieHelper {
		public static HttpCookie Get(string id) {
			return HttpContext.Current.Request.Cookies.Get(id);
		}
		public static HttpCookie Set(string id, string value, DateTime? expires) {
			HttpContext context = HttpContext.Current;
			string cookiepath = context.Request.Path.Substring(0, context.Request.ApplicationPath.Length);

			HttpCookie cookie = new HttpCookie(id, value);
			cookie.Path = cookiepath;
			if (expires.HasValue) {
				cookie.Expires = expires.Value;
			} else {
				cookie.Expires = DateTime.Now.AddYears(100);
			}
			context.Response.Cookies.Add(cookie);
			context.Request.Cookies.Set(cookie);
			return cookie;
		}
		public static HttpCookie Set(string id, string value) {
			return Set(id, value, null);
		}
		public static void Delete(string id) {
			HttpContext context = HttpContext.Current;
			Set(id, null, DateTime.Now.AddDays(-1d));
			context.Request.Cookies.Remove(id);
		}
	}
}
