/*
 * Builds one locale of an iGoogle gadget. It normalises the language and country codes, maps the
 * direction string, and loads messages from a message bundle fetched by URL. Messages from an
 * inline locale element are then laid over the bundle's entries in the same dictionary. Last, it
 * works out the folder under the work directory where that locale's files belong. The first
 * constructor skips all of this and keeps the values it is given.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using HtmlAgilityPack;
using System.Collections.Generic;
namespace Galnodex.Colorado {
    using W3CWidgetConfig;
	internal class IGoogleGadgetLocale {
		private string lang = string.Empty;
		internal string Lang {
			get {
				return this.lang;
			}
		}
		private string country = string.Empty;
		internal string Country {
			get {
				return this.country;
			}
		}
		private dirValues dir;
		internal dirValues Dir {
			get {
				return this.dir;
			}
		}
		private Dictionary<string, string> msgs = new Dictionary<string, string>();
		internal Dictionary<string, string> Msgs {
			get {
				return this.msgs;
			}
		}
		private string folder = string.Empty;
		internal string Folder {
			get {
				return this.folder;
			}
		}
		internal IGoogleGadgetLocale(string lang, string country, dirValues dir, Dictionary<string, string> msgs, string folder) {
			this.lang = lang;
			this.country = country;
			this.dir = dir;
			// Keeps the caller's dictionary object as is, so later changes through either
			// reference are seen by both.
			this.msgs = msgs;
			this.folder = folder;
		}
		/// <summary>
		/// "*" or an empty value becomes "ALL"; anything else is lowercased first, so "zh-CN" still
		/// matches the zh-cn split below into lang "zh" and country "cn".
		/// </summary>
		internal IGoogleGadgetLocale(string lang, string country, string dir, string url, XmlNode LocaleEl, string workDir) {
			this.lang = lang;
			if(this.lang == "*") {
				this.lang = "ALL";
			}
			if(this.lang != "ALL") {
				this.lang = this.lang.ToLower();
			}
			if(this.lang == string.Empty) {
				this.lang = "ALL";
			}
			this.country = country;
			if(this.country == "*") {
				this.country = "ALL";
			}
			if(this.country != "ALL") {
				this.country = this.country.ToLower();
			}
			if(this.country == string.Empty) {
				this.country = "ALL";
			}
			this.dir = stringToDirValues(dir);
			// Only rtl and undef survive: lro and rlo both collapse to ltr, while unknown strings
			// stay undef.
			if(this.dir != dirValues.undef && this.dir != dirValues.rtl) {
				this.dir = dirValues.ltr;
			}
			if(this.lang == "zh-cn") {
				this.lang = "zh";
				this.country = "cn";
			}
			if(this.lang == "zh-tw") {
				this.lang = "zh";
				this.country = "tw";
			}
			// url must not be null, since null passes this test and then fails on Trim; an empty
			// string skips the bundle. A "//" start gets "http:", and a value without "://" is
			// treated as a module name under a fixed Google base URL.
			if(url != string.Empty) {
				XmlDocument doc = new XmlDocument();
				url = url.Trim();
				if (url.Length>1 && url[0] == '/'  && url[1] == '/')
				    url = "http:" + url;
                if (!url.Contains("://"))                   
                    url = "http://www.google.com/ig/modules/"+url;

				bool loaded = this.loadXML(url, ref doc);
				if(!loaded) {
					throw new System.Exception("Can´t load the message bundle file. Please check that url is valid. Url: " + url);
				}
				// Messages are read only when there is exactly one messagebundle element and it is
				// the document root; otherwise the bundle adds nothing and no error is raised.
				if(doc.GetElementsByTagName("messagebundle").Count == 1) {
					if(doc.GetElementsByTagName("messagebundle")[0].ParentNode == doc) {
						foreach(XmlNode curnode in doc.GetElementsByTagName("messagebundle")[0].ChildNodes) {
							if(curnode.Name == "msg") {
								if(curnode.Attributes.GetNamedItem("name") != null) {
									if(curnode.Attributes.GetNamedItem("name").Value != string.Empty) {
										// A new name is added, with empty text if it has no
										// leading text node. A repeated name overwrites only when
										// it has text, so an empty repeat keeps the earlier value.
										if(!this.msgs.ContainsKey(curnode.Attributes.GetNamedItem("name").Value)) {
											if(curnode.FirstChild != null && curnode.FirstChild.NodeType == XmlNodeType.Text) {
												this.msgs.Add(curnode.Attributes.GetNamedItem("name").Value, curnode.FirstChild.Value);
											}
											else {
												this.msgs.Add(curnode.Attributes.GetNamedItem("name").Value, string.Empty);
											}
										}
										else {
											if(curnode.FirstChild != null) {
												if(curnode.FirstChild.NodeType == XmlNodeType.Text) {
													this.msgs[curnode.Attributes.GetNamedItem("name").Value] = curnode.FirstChild.Value;
												} 
											}
										}

									}
								}
							}
						}
					}
				}
			}
			// Inline entries override bundle entries of the same name. Element text wins over the
			// desc attribute, which is only a fallback. Every child node needs a name attribute.
			if(LocaleEl != null) {
				foreach(XmlNode el in LocaleEl.ChildNodes) {
					string name = el.Attributes.GetNamedItem("name").Value;
					string content = string.Empty;
					if(el.Attributes.GetNamedItem("desc") != null) {
						content = el.Attributes.GetNamedItem("desc").Value;
					}
					if(el.FirstChild != null && el.FirstChild.NodeType == XmlNodeType.Text) {
						content = el.FirstChild.Value;
					}
					this.msgs[name] = content;
				}
			}
			// For example, lang "en" with country "us" gives workDir/locales/en-us, and "en" with
			// ALL gives workDir/locales/en. A lang of ALL keeps workDir itself.
			this.folder = workDir;
			if(this.lang != "ALL") {
				if(this.country != "ALL") {
					this.folder = Path.Combine(this.folder, "locales", this.lang + "-" + this.country);
				}
				else {
					this.folder = Path.Combine(this.folder, "locales", this.lang);
				}
			}
		}
		/// <summary>
		/// With the resolver set to null, no external DTDs or entities are fetched. Any failure,
		/// whether network or parse, becomes false, and the constructor turns that into an
		/// exception naming the url.
		/// </summary>
		private bool loadXML(string url, ref XmlDocument doc) {
			try {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(url, settings))
                    doc.Load(reader);
			}
			catch {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Matching is exact and case-sensitive, so "RTL" maps to undef.
		/// </summary>
		private dirValues stringToDirValues(string value) {
			switch(value) {
				case "lro" : return dirValues.lro;
				case "ltr" : return dirValues.ltr;
				case "rlo" : return dirValues.rlo;
				case "rtl" : return dirValues.rtl;
				default : return dirValues.undef;
			}
		}
	}
}
