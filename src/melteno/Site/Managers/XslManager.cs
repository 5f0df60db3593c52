/*
 * Compiles XSLT stylesheets and runs them, reusing compiled work through the ASP.NET Cache when
 * one is supplied. A stylesheet is loaded from a file or virtual path, an XmlDocument, or an
 * embedded resource. Each constructor first looks for a compiled XslCompiledTransform under
 * CacheKey and stores a newly compiled one there. File-based entries depend on the stylesheet and
 * on every file it imports or includes, which GetIncludes finds recursively for the lazy Includes
 * list. Transform applies the stylesheet with optional extension objects and parameters and can
 * cache the output string, tied to the stylesheet's cache entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Net;
using melteno.Site.Managers;

namespace Melteno.Site.Managers {
	public class XslManager {
		private List<FileInfo> includes;

		public string CacheKey { get; private set; }
		public XslCompiledTransform Xslt { get; private set; }
		public FileInfo Path { get; private set; }
		/// <summary>
		/// Computed once on first access and then reused. It lists files from xsl:import and
		/// xsl:include elements, with nested ones after their parent, and it is empty when no
		/// stylesheet was found.
		/// </summary>
		public List<FileInfo> Includes {
			get {
				if (includes == null) {
					if (Path == null) {
						includes = new List<FileInfo>();
					} else {
						includes = GetIncludes(new XmlManager(Path));
					}
				}
				return includes;
			}
		}

		public XslManager(FileInfo path) : this(path, null) { }
		/// <summary>
		/// When the file does not exist even after mapping, Path, CacheKey and Xslt all stay null.
		/// </summary>
		public XslManager(FileInfo path, Cache cache) {
			// A path containing '/' that is no existing file is a virtual path, mapped through the request.
			if (!path.Exists && path.ToString().Contains("/")) {
				path = new FileInfo(HttpContext.Current.Request.MapPath(path.ToString()));
			}
			if (path.Exists) {
				Path = path;
				// The full path is lower-cased, so paths that differ only in case share one cache
				// entry.
				CacheKey = Path.FullName.ToLower();
				if (cache != null && cache[CacheKey] != null) {
					this.Xslt = (XslCompiledTransform)cache[CacheKey];
				}
				if (this.Xslt == null) {
					// create the compiled transform
					this.Xslt = new XslCompiledTransform();

					// credentials is required for network URL's (i.e., http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd)
					XmlUrlResolver xslresolver = new XmlUrlResolver();
					xslresolver.Credentials = System.Net.CredentialCache.DefaultCredentials;

					// use the full trust level (it is less secure, but it is required if your XSL links to external objects)
					this.Xslt.Load(this.Path.FullName, XsltSettings.TrustedXslt, xslresolver);
					// Changing the stylesheet or any file it pulls in removes the cache entry, so
					// the next construction compiles it again.
					if (cache != null) {
						List<string> filesToDependOn = new List<string>();
						
						//add the imported and included files
						foreach (FileInfo file in Includes) {
							filesToDependOn.Add(file.FullName);
						}
						
						//add the main xsl file
						filesToDependOn.Add(this.Path.FullName);

						using (CacheDependency filedep = new CacheDependency(filesToDependOn.ToArray())) {
							cache.Add(CacheKey, this.Xslt, filedep, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
						}
					}
				}
			}
		}
		public XslManager(XmlDocument xml) : this(xml, null, null) { }
		/// <summary>
		/// Unless there is both a cache and a non-empty cacheKey, the document is compiled on every
		/// construction and nothing is stored.
		/// </summary>
		public XslManager(XmlDocument xml, Cache cache, string cacheKey) {
			this.CacheKey = cacheKey;
			if (cache != null && !string.IsNullOrEmpty(this.CacheKey) && cache[this.CacheKey] != null) {
				this.Xslt = (XslCompiledTransform)cache[this.CacheKey];
			}
			if (this.Xslt == null) {
				// create the compiled transform
				this.Xslt = new XslCompiledTransform();

				// credentials is required for network URL's (i.e., http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd)
				XmlUrlResolver xslresolver = new XmlUrlResolver();
				xslresolver.Credentials = System.Net.CredentialCache.DefaultCredentials;

				// use the full trust level (it is less secure, but it is required if your XSL links to external objects)
				this.Xslt.Load(xml, XsltSettings.TrustedXslt, xslresolver);

				if (cache != null && !string.IsNullOrEmpty(this.CacheKey)) {
					cache.Add(this.CacheKey, this.Xslt, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
				}
			}
		}
		public XslManager(Assembly assembly, string resourceName) : this(assembly, resourceName, null) { }
		/// <summary>
		/// resourceName serves as both the manifest resource name and the cache key, and a null
		/// assembly means the assembly that contains XslManager.
		/// </summary>
		public XslManager(Assembly assembly, string resourceName, Cache cache) {
			if (resourceName == null)
				throw new ArgumentNullException("resourceName");

			CacheKey = resourceName;
			if (cache != null) {
				// The lookup uses the resource name alone, so equal names from different
				// assemblies share one entry.
				this.Xslt = (XslCompiledTransform)cache[CacheKey];
			}
			if (this.Xslt == null) {
				if (assembly == null)
					assembly = Assembly.GetExecutingAssembly();
				using (Stream s = assembly.GetManifestResourceStream(resourceName)) {
					using (XmlTextReader r = new XmlTextReader(s)) {

						// create the compiled transform
						this.Xslt = new XslCompiledTransform();

						// credentials is required for network URL's (i.e., http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd)
						XmlUrlResolver xslresolver = new XmlUrlResolver();
						xslresolver.Credentials = System.Net.CredentialCache.DefaultCredentials;

						// use the full trust level (it is less secure, but it is required if your XSL links to external objects)
						this.Xslt.Load(r, XsltSettings.TrustedXslt, xslresolver);
					}
				}
				if (cache != null) {
					cache.Add(CacheKey, this.Xslt, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
				}
			}
		}
		
		/// <summary>
		/// Every Transform overload forwards to the five-argument version and passes null for
		/// whatever it omits.
		/// </summary>
		public string Transform(IXPathNavigable xml) {
			return this.Transform(xml, null, null, null, null);
		}
		public string Transform(IXPathNavigable xml, Cache cache, string cacheKey) {
			return this.Transform(xml, null, null, cache, cacheKey);
		}
		public string Transform(IXPathNavigable xml, ExtensionObjects extensions, Cache cache, string cacheKey) {
			return this.Transform(xml, extensions, null, cache, cacheKey);
		}
		public string Transform(IXPathNavigable xml, Params param, Cache cache, string cacheKey) {
			return this.Transform(xml, null, param, cache, cacheKey);
		}
		public string Transform(IXPathNavigable xml, ExtensionObjects extensions, Params param) {
			return this.Transform(xml, extensions, param, null, null);
		}
		/// <summary>
		/// Returns the cached output for cacheKey when there is one; an empty cached string counts
		/// as a miss, so the transform runs again.
		/// </summary>
		public string Transform(IXPathNavigable xml, ExtensionObjects extensions, Params param, Cache cache, string cacheKey) {
			string result = null;
			if (cache != null && !string.IsNullOrEmpty(cacheKey)) {
				result = (string)cache[cacheKey];
			}
			if (string.IsNullOrEmpty(result)) {
				// setup extension objects
				XsltArgumentList arguments = new XsltArgumentList();
				if (extensions != null) {
					foreach (ExtensionObject ext in extensions) {
						arguments.AddExtensionObject(ext.NamespaceUri, ext.Extension);
					}
				}
				// setup parameters
				if (param != null) {
					foreach (Param p in param) {
						arguments.AddParam(p.Name, p.NamespaceUri, p.Value);
					}
				}
				// transform
				using (MemoryStream stream = new MemoryStream()) {
					// Writing through the stylesheet's OutputSettings applies its xsl:output
					// method, indentation and encoding.
					using (XmlWriter sw = XmlWriter.Create(stream, Xslt.OutputSettings)) {
						Xslt.Transform(xml, arguments, sw);
					}
					// The bytes are decoded with that same encoding. A byte order mark written as
					// a preamble decodes to U+FEFF (65279), and the loop below strips every such
					// leading character.
					result = this.Xslt.OutputSettings.Encoding.GetString(stream.ToArray());
					// we need to remove the BOM
					char bom = (char)65279;
					while (result.Length > 0 && result[0] == bom) {
						result = result.Substring(1);
					}
				}

				if (cache != null && !string.IsNullOrEmpty(cacheKey)) {
					// These are cache keys, not file names: CacheDependency's second argument
					// lists other cache entries, so removing the stylesheet's entry also removes
					// this result. When there are parameters, the Params object's hash code is
					// appended to the key.
					string[] filesToDependOn = new string[] { this.CacheKey, cacheKey };
					if (param != null && param.Count > 0)
						filesToDependOn[1] += param.GetHashCode().ToString();
					using (CacheDependency filedep = new CacheDependency(null, filesToDependOn)) {
						cache.Add(cacheKey, result, filedep, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks the stylesheet depth-first, resolving each href against the directory of the file
		/// that contains it, with '/' turned into '\', and then searching that file for its own
		/// imports. Example: href "common/base.xsl" inside C:\site\page.xsl gives
		/// C:\site\common\base.xsl.
		/// </summary>
		private List<FileInfo> GetIncludes(XmlManager template) {
			List<FileInfo> includeList = new List<FileInfo>();
			if (template != null) {
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(template.Xml.NameTable);
				// The prefix only binds the query; the document itself may use another prefix,
				// because elements match by namespace URI.
				nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
				foreach (XmlElement element in template.GetNodeList("//xsl:import | //xsl:include", nsmgr)) {
					string elementPath = element.Attributes["href"].Value.Replace("/", "\\");
					FileInfo includes = new FileInfo(template.Path.DirectoryName + "\\" + elementPath);
					includeList.Add(includes);
					includeList.AddRange(GetIncludes(new XmlManager(includes)));
				}
			}
			return includeList;
		}

		// Parameters for the XSL
		public class Param {
			public string Name { get; private set; }
			public string NamespaceUri { get; private set; }
			public object Value { get; private set; }

			/// <summary>
			/// A null or empty namespace is stored as the empty string, which stands for a
			/// parameter with no namespace.
			/// </summary>
			public Param(string name, string namespaceUri, object value) {
				this.Name = name;
				if (string.IsNullOrEmpty(namespaceUri)) {
					this.NamespaceUri = string.Empty;
				} else {
					this.NamespaceUri = namespaceUri;
				}
				this.Value = value;
			}
		}
		/// <summary>
		/// Keyed by name only, so two parameters with the same name in different namespaces cannot
		/// both be added.
		/// </summary>
		public class Params: KeyedCollection<string, XslManager.Param> {
			protected override string GetKeyForItem(Param item) {
				return item.Name;
			}
		}

		// External objects for the XSL
		public class ExtensionObject {
			public string NamespaceUri { get; private set; }
			public object Extension { get; private set; }

			public ExtensionObject(string namespaceUri, object extension) {
				if (string.IsNullOrEmpty(namespaceUri)) {
					this.NamespaceUri = string.Empty;
				} else {
					this.NamespaceUri = namespaceUri;
				}
				this.Extension = extension;
			}
		}
		/// <summary>
		/// Keyed by namespace URI, so each namespace holds one extension object.
		/// </summary>
		public class ExtensionObjects: KeyedCollection<string, XslManager.ExtensionObject> {
			protected override string GetKeyForItem(ExtensionObject item) {
				return item.NamespaceUri;
			}
		}

		// Custom context, required to handle XPath built-in functions
		public class Context: XsltContext {
			#region Constructors
			public Context() : base() { }
			public Context(NameTable nt) : base(nt) { }
			#endregion

			#region Override functions

			#region Context functions
			/// <summary>
			/// Reports every pair of documents as equal in document order.
			/// </summary>
			public override int CompareDocument(string baseUri, string nextbaseUri) {
				return 0;
			}

			public override bool PreserveWhitespace(XPathNavigator node) {
				return false;
			}

			public override bool Whitespace {
				get {
					return false;
				}
			}
			#endregion

			/// <summary>
			/// Prefix and argument types are ignored. Any name resolves to an XPathContextFunction,
			/// and names it does not handle give null only when invoked.
			/// </summary>
			public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes) {
				return new XPathContextFunction(name);
			}

			/// <summary>
			/// No variables are resolved; every reference gets null.
			/// </summary>
			public override IXsltContextVariable ResolveVariable(string prefix, string name) {
				return null;
			}
			#endregion

			#region Context function class
			class XPathContextFunction: IXsltContextFunction {
				#region functions to resolve
				public string FunctionName { get; private set; }
				#endregion

				#region IXsltContextFunction Members

				public XPathResultType[] ArgTypes {
					get { return null; }
				}

				public XPathResultType ReturnType {
					get { return XPathResultType.String; }
				}

				/// <summary>
				/// Together with Maxargs this allows one or two arguments, and only contains and
				/// start-with use the second one.
				/// </summary>
				public int Minargs {
					get { return 1; }
				}

				public int Maxargs {
					get { return 2; }
				}

				public XPathContextFunction(string functionName) {
					this.FunctionName = functionName;
				}

				public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext) {
					XmlNode context = ((IHasXmlNode)docContext).GetNode();
					string value = null;
					if (args[0] is XPathNodeIterator) {
						XPathNodeIterator iterator = (XPathNodeIterator)args[0];
						if (iterator.MoveNext()) {
							value = iterator.Current.Value;
						}
					} else {
						value = Convert.ToString(args[0]);
					}

					switch (this.FunctionName) {
						case "lower-case":
							if (value != null)
								return value.ToLower();
							break;
						case "upper-case":
							if (value != null)
								return value.ToUpper();
							break;
						case "contains":
							return (value != null && value.Contains(Convert.ToString(args[1])));
						case "start-with":
							return (value != null && value.StartsWith(Convert.ToString(args[1])));
					}
					return null;
				}
				#endregion
			}
			#endregion
		}
	}
}
