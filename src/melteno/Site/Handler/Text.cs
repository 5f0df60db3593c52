/*
 * Serves text drawn as a PNG image. The query string gives the text in "t" and a font XML file in
 * "x", and its other keys can override that file's settings. Helper.FontXml merges the file and
 * query options, Helper.CreateText draws the bitmap, and the PNG bytes are written to the
 * response.
 */
namespace melteno.site.Handler
{
    using System;
    using System.Collections.Specialized;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;

    using Melteno.Site;

    public class Text : IHttpHandler
    {
        /// <summary>
        /// True because the handler keeps no per-request fields, so one instance can serve many
        /// requests.
        /// </summary>
        Boolean IHttpHandler.IsReusable
        {
            get
            {
                return true;
            }
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;
            response.Clear();
            response.ClearHeaders();
            response.ClearContent();

            response.ContentType = "image/png";

            NameValueCollection collection = context.Request.QueryString;
            String text = collection["t"];
            String file = collection["x"];

            // When the file is missing or lies outside the site, the reply still has the image/png
            // type but an empty body.
            if (!String.IsNullOrEmpty(file) && IsInApplication(context, file))
            {
                Helper.FontXml fontXml = new Helper.FontXml(file, context.Request.QueryString);

                using (System.Drawing.Bitmap bmp = Helper.CreateText(text, fontXml.Transform, fontXml.Font, fontXml.Size, fontXml.Style, fontXml.Color, fontXml.BgColor, fontXml.Rotate, fontXml.Spacing, fontXml.MaxWidth))
                {
                    using (MemoryStream image = new MemoryStream())
                    {
                        bmp.Save(image, ImageFormat.Png);
                        Byte[] data = new Byte[image.Length];
                        image.Position = 0;
                        image.Read(data, 0, (Int32)image.Length);

                        response.BinaryWrite(data);
                    }
                }
            }

            response.Flush();
            response.End();
            response.Close();
        }

        private static Boolean IsInApplication(HttpContext context, String file)
        {
            String root = Path.GetFullPath(context.Request.PhysicalApplicationPath);
            // The trailing separator stops a sibling folder from matching by prefix. With root
            // C:\site\, the path C:\site2\f.xml fails and C:\site\f.xml passes.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses ".." segments before the prefix test, and it resolves a
            // relative path against the process's current directory.
            String full = Path.GetFullPath(file);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
