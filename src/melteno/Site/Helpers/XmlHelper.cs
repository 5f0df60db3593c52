/*
 * Static helpers that answer XPath queries on XML files, list the folders and files under a site
 * path as small XML documents, and turn values into strings for XML output. Each file query builds
 * a new XmlManager, so the file is read on every call. GetFoldersNode and GetFilesNode write
 * markup into a StringBuilder and parse it back through XmlManager. Folder listings call
 * GetFilesNode for each folder and call themselves for subfolders, and all of them map paths
 * through the current HTTP context.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using melteno.Site.Managers;
using HttpContext = System.Web.HttpContext;

namespace Melteno.Site.Helpers
{
	public sealed class XmlHelper
	{
		public static XPathNavigator GetNode(string filePath, string xPath)
		{
			FileInfo fileInfo = new FileInfo(filePath);

			XmlManager manager = new XmlManager(fileInfo);

			return manager.GetNode(xPath).CreateNavigator();
		}

		public static XPathNavigator GetNodeList(string filePath, string xPath)
		{
			FileInfo fileInfo = new FileInfo(filePath);

			XmlManager manager = new XmlManager(fileInfo);

			return manager.GetNodeListNavigator(xPath);
		}

		public static string GetElementValue(string filePath, string xPath)
		{
			FileInfo fileInfo = new FileInfo(filePath);

			XmlManager manager = new XmlManager(fileInfo);

			return manager.GetElementValue(xPath);
		}

		public static string GetAttributeValue(string filePath, string xPath, string attribute)
		{
			FileInfo fileInfo = new FileInfo(filePath);

			XmlManager manager = new XmlManager(fileInfo);

			return manager.GetAttributeValue(xPath, attribute);
		}

		public static XPathNavigator GetFolders(string path, bool recursive, bool files)
		{
			return GetFolders(path, "*", recursive, files);
		}

		public static XPathNavigator GetFolders(string path, string filter, bool recursive, bool files)
		{
			return GetFoldersNode(path, filter, recursive, files).CreateNavigator();
		}

		/// <summary>
		/// Builds a folders element with one folder element per non-hidden subdirectory that
		/// matches filter. Each holds its file listing when files is set and a nested folders
		/// element when recursive is set; the same filter applies to both folders and files.
		/// </summary>
		public static XmlNode GetFoldersNode(string path, string filter, bool recursive, bool files)
		{
			StringBuilder xml = new StringBuilder();

			xml.Append("<folders>");

			try
			{
				// path is a virtual path that MapPath resolves to disk; a missing directory yields
				// an empty folders element.
				DirectoryInfo info = new DirectoryInfo(HttpContext.Current.Server.MapPath(path));

				if (info.Exists)
				{
					foreach (DirectoryInfo folderInfo in info.GetDirectories(filter))
					{
						// Hide specific elements
						if ((folderInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
						{
							continue;
						}

						// version is the last write time as fourteen digits, yyyyMMddHHmmss; child
						// paths join path and name with a slash, so "~/media" and "img" give
						// "~/media/img".
						xml.AppendFormat("<folder path=\"{0}/{1}\" name=\"{1}\" version=\"{2}\">", path, folderInfo.Name, folderInfo.LastWriteTime.ToString("yyyyMMddHHmmss"));

						if (files)
						{
							xml.Append(GetFilesNode(string.Format("{0}/{1}", path, folderInfo.Name), filter).OuterXml);
						}

						if (recursive)
						{
							xml.Append(GetFoldersNode(string.Format("{0}/{1}", path, folderInfo.Name), filter, true, files).OuterXml);
						}

						xml.Append("</folder>");
					}
				}
			}
			finally
			{
				// The closing tag is added in finally, but an exception from the scan still
				// reaches the caller and nothing is returned.
				xml.Append("</folders>");
			}

			return new XmlManager(xml.ToString()).Xml;
		}

		public static XPathNavigator GetFiles(string path)
		{
			return GetFiles(path, string.Empty);
		}

		public static XPathNavigator GetFiles(string path, string filter)
		{
			return GetFilesNode(path, filter).CreateNavigator();
		}

		public static XmlNode GetFilesNode(string path, string filter)
		{
			return GetFilesNode(path, filter, false);
		}

		/// <summary>
		/// Lists the non-hidden files of one directory; any exception yields an empty files element
		/// instead.
		/// </summary>
		public static XmlNode GetFilesNode(string path, string filter, bool fullPath)
		{
			try
			{
				if (path.StartsWith("~"))
				{
					// A leading tilde becomes the application path. For an application at the site
					// root that path is "/", so "~/media" turns into "//media", and the next check
					// reduces it to "/media".
					path = HttpContext.Current.Request.ApplicationPath + path.Substring(1);
				}

				if (path.StartsWith("//"))
				{
					path = path.Substring(1);
				}

				StringBuilder xml = new StringBuilder();

				DirectoryInfo info = new DirectoryInfo(HttpContext.Current.Server.MapPath(path));

				string rootPath = string.Empty;

				if (fullPath)
				{
					rootPath = string.Format(
						"{0}://{1}{2}",
						HttpContext.Current.Request.Url.Scheme,
						HttpContext.Current.Request.Url.Host,
						HttpContext.Current.Request.Url.Port != 80 ? ":" + HttpContext.Current.Request.Url.Port.ToString() : "");
				}

				xml.AppendFormat("<files path=\"{0}{1}\" name=\"{2}\">", rootPath, path, info.Name);

				FileInfo[] files;

				// An empty filter lists every file.
				if (string.IsNullOrEmpty(filter))
				{
					files = info.GetFiles();
				}
				else
				{
					files = info.GetFiles(filter);
				}

				foreach (FileInfo fileInfo in files)
				{
					// Hide specific elements
					if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
					{
						continue;
					}

					// extension drops the leading dot, so "logo.png" gives "png".
					xml.AppendFormat(
						"<file path=\"{0}{1}/{2}\" name=\"{2}\" version=\"{3}\" extension=\"{4}\" />",
						rootPath,
						path,
						fileInfo.Name,
						fileInfo.LastWriteTime.ToString("yyyyMMddHHmmss"),
						fileInfo.Extension.TrimStart('.'));
				}

				xml.Append("</files>");

				return new XmlManager(xml.ToString()).Xml;
			}
			catch
			{
			}

			return new XmlManager("<files />").Xml;
		}

		#region Xml -> Flash

		public static string GetObject(object value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return value.ToString();
			}
		}

		/// <summary>
		/// The ampersand is replaced first so the entities added for the angle brackets are not
		/// escaped again: "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
		/// </summary>
		public static string GetString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			else
			{
				return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			}
		}

		public static string GetInt(int? value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return Convert.ToString(value);
			}
		}

		/// <summary>
		/// Formats in the current culture and then swaps commas for dots, so 12,5 under a comma
		/// culture is written 12.5.
		/// </summary>
		public static string GetDouble(double? value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return Convert.ToString(value).Replace(",", ".");
			}
		}

		public static string GetDecimal(decimal? value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return Convert.ToString(value).Replace(",", ".");
			}
		}

		public static string GetXml(XmlNode value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return value.OuterXml;
			}
		}

		/// <summary>
		/// Writes one element per date part plus a string element in yyyy-MM-ddTHH:mm:ss form; the
		/// result is a fragment with no single root.
		/// </summary>
		public static string GetDate(DateTime? value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return string.Format("<year>{0}</year><month>{1}</month><day>{2}</day><hour>{3}</hour><minute>{4}</minute><second>{5}</second><string>{6}</string>", ((DateTime)value).Year, ((DateTime)value).Month, ((DateTime)value).Day, ((DateTime)value).Hour, ((DateTime)value).Minute, ((DateTime)value).Second, ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss"));
			}
		}

		public static string GetBool(bool? value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			else
			{
				return (bool)value ? "true" : "false";
			}
		}

		#endregion Xml -> Flash
	}
}
