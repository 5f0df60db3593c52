using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;

namespace Melteno.Site.Helpers
{
    /// <summary>
    /// Builds site links: local files versioned by last write time, links on the remote file
    /// service named by the melteno.apiUrl and melteno.siteId app settings, and links to the
    /// site's .axd handlers. Most methods return the exception message in place of a link when
    /// something fails.
    /// </summary>
    public sealed class UrlHelper
    {
        /// <summary>
        /// Gets the file path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetPath(string file)
        {
            return GetPath(file, null);
        }

        /// <summary>
        /// Gets the file path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetPath(string file, string leading)
        {
            FileInfo fileInfo = null;

            // MapPath throws for paths it cannot map, such as absolute URLs, and that case falls
            // through to the cms/data/ lookup.
            try
            {
                fileInfo = new FileInfo(HttpContext.Current.Server.MapPath(file));
            }
            catch (Exception)
            {
            
            }

            if ((fileInfo == null) || (!fileInfo.Exists))
            {
                // Retries from the cms/data/ segment under the application root, so a link ending
                // in /cms/data/media/a.css maps as ~/cms/data/media/a.css. The search ignores
                // case, but the original casing is kept.
                var dataIndex = file.ToLower().IndexOf("cms/data/");
                if (dataIndex > -1)
                {
                    fileInfo = new FileInfo(HttpContext.Current.Server.MapPath("~/" + file.Substring(dataIndex)));
                }
            }
            
            try
            {
                if ((fileInfo == null) || (!fileInfo.Exists))
                    throw new FileNotFoundException();

                if (!string.IsNullOrEmpty(leading))
                {
                    // With leading set, the path is cut back to its src/ segment, or else its cms/
                    // segment, before leading is put in front. With leading L, ~/src/css/site.css
                    // gives Lsrc/css/site.css.
                    var segmentIndex = file.ToLower().IndexOf("src/");                    
                    if (segmentIndex == -1)
                    {
                        segmentIndex = file.ToLower().IndexOf("cms/");
                    }
                    if (segmentIndex > -1)
                    {
                        file = leading + file.Substring(segmentIndex);
                    }
                    else
                    {
                        file = leading + file;
                    }
                }

                // The version is the last write time as yyyyMMddHHmmss, so the link changes
                // whenever the file is saved. & is used when the path already has a query.
                return file + ((file.Contains("?")) ? "&" : "?") + "v=" + fileInfo.LastWriteTime.ToString("yyyyMMddHHmmss");
            }
            catch
            {
                // A file that cannot be found gets the current time instead, so its link differs
                // on every call. leading is put in front of the whole path without cutting it.
                if (!string.IsNullOrEmpty(leading))
                {
                    file = leading + file;
                }
                return file + ((file.Contains("?")) ? "&" : "?") + "v=" + DateTime.Now.ToString("yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// Strips the case-sensitive /cms/Data/Media/ prefix and joins apiUrl, api/v1, siteId,
        /// files and the path with single slashes. A missing apiUrl setting makes TrimEnd throw,
        /// and GetImagePath returns that message.
        /// </summary>
        private static string ImagePath(string filePath, string leading)
        {
            filePath = filePath.Replace("/cms/Data/Media/", "");

            string apiUrl = ConfigurationManager.AppSettings["melteno.apiUrl"];
            string siteId = ConfigurationManager.AppSettings["melteno.siteId"];
            return apiUrl.TrimEnd(new char[] { '/' }) + "/api/v1/" + siteId + "/files/" + filePath.TrimStart(new char[] { '/' });
        }

        /// <summary>
        /// Same prefix stripping as ImagePath, but the route puts downloads before the site id.
        /// Unlike the image methods, exceptions here reach the caller.
        /// </summary>
        public string GetDowloadPath(string fileKey)
        {
            fileKey = fileKey.Replace("/cms/Data/Media/", "");

            string apiUrl = ConfigurationManager.AppSettings["melteno.apiUrl"];
            string siteId = ConfigurationManager.AppSettings["melteno.siteId"];
            return apiUrl.TrimEnd(new char[] { '/' }) + "/api/v1/downloads/" + siteId + "/files/" + fileKey.TrimStart(new char[] { '/' });
        }
        
        /// <summary>
        /// Gets the url
        /// </summary>
        /// <param name="path"></param>
        /// <see cref="GetUrl"/>
        /// <returns></returns>
        public static string GetProxyUrl(string file)
        {
            return GetProxyUrl(file, null);
        }

        /// <summary>
        /// Gets the url
        /// </summary>
        /// <param name="path"></param>
        /// <see cref="GetUrl"/>
        /// <returns></returns>
        public static string GetProxyUrl(string file, string leading)
        {
            // Never throws. A failure comes back as the exception message instead of a link.
            try
            {
                return GetPath(file, leading);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The v parameter is the current time, so the link changes on every call.
        /// </summary>
        public static string GetNewsletterImage(string code)
        {
            return String.Format(@"NewsletterImage.axd?c={0}&v={1}", HttpContext.Current.Server.UrlEncode(code), DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetProxyImageConstrainProportionsUrl(string filePath, bool height, int value)
        {
            return GetProxyImageConstrainProportionsUrl(filePath, height, value, null);
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetProxyImageConstrainProportionsUrl(string filePath, bool height, int value, string leading)
        {
            // height selects the h parameter, otherwise w. The query always starts with ?,
            // whatever filePath already holds.
            string path = String.Format("{0}?h={1}", filePath, value);
            if (!height)
                path = String.Format("{0}?w={1}", filePath, value);

            return GetImagePath(path, leading);
        }

        /// <summary>
        /// Get proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static string GetProxyImageFixedSizeUrl(string filePath, int width, int height)
        {
            return GetProxyImageFixedSizeUrl(filePath, width, height, null);
        }

        /// <summary>
        /// Get proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static string GetProxyImageFixedSizeUrl(string filePath, int width, int height, string leading)
        {
            return GetImagePath(String.Format("{0}?mode=stretch&w={1}&h={2}", filePath, width, height), leading);
        }

        /// <summary>
        /// Get proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        public static string GetProxyImageResizeRatioUrl(string filePath, int maxWidth, int maxHeight)
        {
            return GetProxyImageResizeRatioUrl(filePath, maxWidth, maxHeight, null);
        }

        /// <summary>
        /// Get proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        public static string GetProxyImageResizeRatioUrl(string filePath, int maxWidth, int maxHeight, string leading)
        {
            return GetImagePath(String.Format("{0}?mode=max&w={1}&h={2}", filePath, maxWidth, maxHeight), leading);
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="cropWidth"></param>
        /// <param name="cropHeight"></param>
        /// <param name="horizontal"></param>
        /// <param name="vertical"></param>
        /// <returns></returns>
        public static string GetProxyImageBoxCropUrl(string filePath, int width, int height, int horizontal, int vertical)
        {
            return GetProxyImageBoxCropUrl(filePath, width, height, horizontal, vertical, null);
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="cropWidth"></param>
        /// <param name="cropHeight"></param>
        /// <param name="horizontal"></param>
        /// <param name="vertical"></param>
        /// <returns></returns>
        public static string GetProxyImageBoxCropUrl(string filePath, int width, int height, int horizontal, int vertical, string leading)
        {
            string alignment = GetAlignment(horizontal, vertical);
            return GetImagePath(String.Format("{0}?mode=crop&scale=both&w={1}&h={2}&alignment={3}", filePath, width, height, alignment), leading);
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetProxyImageUrl(string filePath)
        {
            return GetProxyImageUrl(filePath, null);
        }

        /// <summary>
        /// Gets the proxy by filepath
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetProxyImageUrl(string filePath, string leading)
        {
            return GetImagePath(filePath, leading);
        }

        /// <summary>
        /// Gets the script include path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetValidatorInclude(string filePath)
        {
            try
            {
                return GetPath(filePath, "Validator.axd?f=");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Gets the webresource path
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static string GetResourceUrl(string assembly, string resource)
        {
            try
            {
                AssemblyName assemblyName;
                // Without an assembly name the executing assembly is used. Otherwise
                // bin/{assembly}.dll is mapped relative to the current request. The version in v
                // makes the link change when the assembly version changes.
                if (String.IsNullOrEmpty(assembly))
                    assemblyName = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location);
                else
                    assemblyName = AssemblyName.GetAssemblyName(HttpContext.Current.Server.MapPath(String.Format("bin/{0}.dll", assembly)));

                assembly = assemblyName.Name;

                return String.Format("Resource.axd?a={0}&r={1}&v={2}", assembly, resource, assemblyName.Version);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Gets the url to the page. 
        /// If a full path is specified the full path to the page is returned, otherwise the queryparameter is appended
        /// </summary>
        /// <param name="path"></param>
        /// <see cref="GetProxyUrl"/>
        /// <returns></returns>
        public static string GetUrl(string path)
        {
            return GetUrl(path, null);
        }

        /// <summary>
        /// Gets the url to the page. 
        /// If a full path is specified the full path to the page is returned, otherwise the queryparameter is appended
        /// </summary>
        /// <param name="path"></param>
        /// <see cref="GetProxyUrl"/>
        /// <returns></returns>
        public static string GetUrl(string path, string path2)
        {
            // A non-empty path2 replaces path. For example, pages/a/b.wxc gives ?id=pages/a&cId=b,
            // and pages/a/b.wxc/c gives ?id=pages/a&cId=b&rId=c. pages/x gives ?id=pages/x,
            // media/x.jpg gives ~/cms/data/media/x.jpg, and a path without / comes back as is.
            if (!string.IsNullOrEmpty(path2))
            {
                path = path2;
            }
            List<string> paths = new List<string>(path.Split('/'));
            StringBuilder sb = null;

            if (paths.Count > 1)
            {
                if (paths[paths.Count - 1].EndsWith(".wxc"))
                {
                    // One .wxc

                    string fileName = paths[paths.Count - 1];

                    // Drops the four characters of .wxc.
                    fileName = fileName.Remove(fileName.Length - 4);
                    paths.RemoveAt(paths.Count - 1);

                    foreach (string item in paths)
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder();
                            sb.AppendFormat("?id={0}", item);
                        }
                        else
                            sb.AppendFormat("/{0}", item);
                    }
                    sb.AppendFormat("&cId={0}", fileName);

                    return sb.ToString();
                }
                else if (paths[paths.Count - 2].EndsWith(".wxc"))
                {
                    // Two wxc

                    string fileName = paths[paths.Count - 1];
                    paths.RemoveAt(paths.Count - 1);

                    string fileName2 = paths[paths.Count - 1];
                    fileName2 = fileName2.Remove(fileName2.Length - 4);
                    paths.RemoveAt(paths.Count - 1);

                    foreach (string item in paths)
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder();
                            sb.AppendFormat("?id={0}", item);
                        }
                        else
                            sb.AppendFormat("/{0}", item);
                    }
                    // b.wxc/c has no folder left, which gives ?id=&cId=b&rId=c.
                    if (sb == null)
                        sb = new StringBuilder("?id=");
                    sb.AppendFormat("&cId={0}", fileName2);
                    sb.AppendFormat("&rId={0}", fileName);

                    return sb.ToString();
                }
                else if (paths[0] == "pages")
                    return "?id=" + path;
                else if (paths[0] == "media")
                    return "~/cms/data/" + path;
            }
            return path;
        }

        /// <summary>
        /// Gets the size of the file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetFileSize(string file)
        {
            // A missing file or any error gives an empty string.
            try
            {
                FileInfo fileInfo = new FileInfo(HttpContext.Current.Server.MapPath(file));
                if (fileInfo.Exists)
                {
                    long size = fileInfo.Length;

                    string metric;
                    decimal rounded;
                    // Thresholds sit at 999, so 999 bytes already shows as 1 KB. MB and larger
                    // keep one decimal: 1,234,567 bytes rounds to 12 and shows as 1.2 MB.
                    // Math.Round on decimal rounds halves to even, so 4,500 bytes shows as 4 KB
                    // and 5,500 as 6 KB. The number is formatted with the current culture.
                    if (size < 999)
                    {
                        metric = "B";
                        rounded = size;
                    }
                    else if (size < 999999)
                    {
                        metric = "KB";
                        rounded = (Math.Round((decimal)size / 1000));
                    }
                    else if (size < 999999999)
                    {
                        metric = "MB";
                        rounded = (Math.Round((decimal)size / 100000)) / 10;
                    }
                    else if (size < 999999999999)
                    {
                        metric = "GB";
                        rounded = (Math.Round((decimal)size / 100000000)) / 10;
                    }
                    else
                    {
                        metric = "TB";
                        rounded = (Math.Round((decimal)size / 100000000000)) / 10;
                    }

                    return String.Format("{0} {1}", rounded, metric);
                }
            }
            catch
            {
                return "";
            }

            return "";
        }

        private static string GetImagePath(string path, string leading)
        {
            try
            {
                return ImagePath(path, leading);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 0 means top or left, 1 means bottom or right, and any other value means middle or
        /// center. The vertical word comes first, so horizontal 1 with vertical 0 gives topright.
        /// </summary>
        private static string GetAlignment(int horizontal, int vertical)
        {
            string alignment = "middle";
            if (vertical == 0)
                alignment = "top";
            if (vertical == 1)
                alignment = "bottom";

            string align = "center";
            if (horizontal == 0)
                align = "left";
            if (horizontal == 1)
                align = "right";

            return alignment + align;
        }
    }
}
