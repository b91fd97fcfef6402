// Stand-in for SharePoint's server object model (namespace Microsoft.SharePoint): only the members
// the parts call. Sites, webs, lists and groups are read from the farm file that SP_FARM names when
// an object is opened, and a change is written back to that file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    internal class FarmFile
    {
        private readonly string _path;
        internal readonly XDocument Doc;

        private FarmFile(string path)
        {
            _path = path;
            Doc = XDocument.Load(path);
        }

        internal static FarmFile Open()
        {
            string path = Environment.GetEnvironmentVariable("SP_FARM");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("SP_FARM names no farm file.");
            return new FarmFile(path);
        }

        internal void Save()
        {
            Doc.Save(_path);
        }

        internal static string Url(XElement e)
        {
            return ((string)e.Attribute("url")).TrimEnd('/');
        }

        /// <summary>True when url is root itself or lies below it.</summary>
        internal static bool Within(string url, XElement e)
        {
            string root = Url(e);
            url = url.TrimEnd('/');
            return url.Equals(root, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Of the sites or webs that url lies within, the one nearest to it.</summary>
        internal static XElement Nearest(IEnumerable<XElement> elements, string url)
        {
            return elements.Where(e => Within(url, e)).OrderByDescending(e => Url(e).Length).FirstOrDefault();
        }

        internal static Guid Id(XElement e)
        {
            return Guid.Parse((string)e.Attribute("id"));
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly FarmFile Farm;
        internal readonly XElement Element;
        internal readonly bool Elevated = SPSecurity.Elevated;
        private readonly string _url;

        public SPSite(string url)
        {
            // Each SPSite loads its own copy of the farm file, and every save writes that whole
            // copy back, so a save through one SPSite drops changes saved meanwhile through
            // another; SharePoint's content database keeps both.
            Farm = FarmFile.Open();
            Element = FarmFile.Nearest(Farm.Doc.Descendants("site"), url) ?? throw new FileNotFoundException("No site collection answers for " + url + ".");
            _url = url;
        }

        public SPSite(Guid id)
        {
            Farm = FarmFile.Open();
            Element = Farm.Doc.Descendants("site").FirstOrDefault(s => FarmFile.Id(s) == id) ?? throw new FileNotFoundException("No site collection " + id + ".");
            _url = FarmFile.Url(Element);
        }

        public Guid ID { get { return FarmFile.Id(Element); } }

        public SPWeb RootWeb { get { return new SPWeb(this, Element.Element("web")); } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(this, Element.Descendants("web")); } }

        public SPWebApplication WebApplication { get { return new SPWebApplication(Element.Parent); } }

        /// <summary>The web that the URL this site was opened with points at.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, FarmFile.Nearest(Element.Descendants("web"), _url));
        }

        public SPWeb OpenWeb(Guid id)
        {
            return new SPWeb(this, Element.Descendants("web").FirstOrDefault(w => FarmFile.Id(w) == id)
                ?? throw new FileNotFoundException("No web " + id + " in " + FarmFile.Url(Element) + "."));
        }

        /// <summary>
        /// The lcid is ignored and every template under the site is returned, whereas SharePoint
        /// returns only the custom templates for that language.
        /// </summary>
        public SPWebTemplateCollection GetCustomWebTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(Element.Elements("template"));
        }

        /// <summary>
        /// Does nothing here, so the site stays usable afterwards; in SharePoint, Dispose releases
        /// the site's unmanaged resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        private readonly SPSite _site;
        private readonly XElement _element;
        private bool _disposed;

        internal SPWeb(SPSite site, XElement element)
        {
            _site = site;
            _element = element;
        }

        internal XElement Element { get { return Open(_element); } }

        private T Open<T>(T value)
        {
            if (_disposed) throw new InvalidOperationException("This SPWeb has been disposed and cannot be used.");
            return value;
        }

        internal FarmFile Farm { get { return _site.Farm; } }

        public Guid ID { get { return FarmFile.Id(Element); } }

        public string Url { get { return FarmFile.Url(Element); } }

        public SPSite Site { get { return Open(_site); } }

        public SPWebCollection Webs { get { return new SPWebCollection(_site, Element.Elements("web"), Element); } }

        public SPListCollection Lists { get { return new SPListCollection(Element); } }

        public SPPropertyBag Properties { get { return new SPPropertyBag(this); } }

        /// <summary>SHAREPOINT\system inside RunWithElevatedPrivileges, else the signed-in web user, else the process account.</summary>
        public SPUser CurrentUser
        {
            get
            {
                string name = Site.Elevated ? "SHAREPOINT\\system" : HttpContext.Current?.User?.Identity?.Name;
                if (string.IsNullOrEmpty(name)) name = Environment.UserDomainName + "\\" + Environment.UserName;
                return new SPUser(name);
            }
        }

        public SPGroup AssociatedVisitorGroup { get { return Group("Visitors"); } }
        public SPGroup AssociatedMemberGroup { get { return Group("Members"); } }
        public SPGroup AssociatedOwnerGroup { get { return Group("Owners"); } }

        /// <summary>
        /// A missing group is created in the farm file here, whereas SharePoint's Associated group
        /// properties return null when the web has no such group.
        /// </summary>
        private SPGroup Group(string type)
        {
            XElement group = Element.Elements("group").FirstOrDefault(g => (string)g.Attribute("type") == type);
            if (group == null) Element.Add(group = new XElement("group", new XAttribute("type", type)));
            return new SPGroup(this, group);
        }

        /// <summary>
        /// The scope is ignored and the shared parts of the page are always used; SharePoint
        /// returns shared or personal parts by scope.
        /// </summary>
        public SPLimitedWebPartManager GetLimitedWebPartManager(string pageUrl, PersonalizationScope scope)
        {
            return new SPLimitedWebPartManager(this, pageUrl);
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public class SPWebCollection : IEnumerable
    {
        private readonly SPSite _site;
        private readonly XElement[] _webs;
        private readonly XElement _parent;

        internal SPWebCollection(SPSite site, IEnumerable<XElement> webs, XElement parent = null)
        {
            _site = site;
            _webs = webs.ToArray();
            _parent = parent;
        }

        public int Count { get { return _webs.Length; } }

        public SPWeb this[int index] { get { return new SPWeb(_site, _webs[index]); } }

        /// <summary>A child web by the last segment of its URL.</summary>
        public SPWeb this[string name]
        {
            get
            {
                return new SPWeb(_site, Find(name) ?? throw new ArgumentException("There is no web named \"" + name + "\" under " + FarmFile.Url(_parent) + "."));
            }
        }

        private XElement Find(string name)
        {
            return _webs.FirstOrDefault(w => string.Equals(FarmFile.Url(w).Split('/').Last(), name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _webs.Select(w => new SPWeb(_site, w)).GetEnumerator();
        }

        /// <summary>Creates a child web holding copies of the template's lists and web parts, with new ids.</summary>
        public SPWeb Add(string url, string title, string description, uint lcid, SPWebTemplate template, bool useUniquePermissions, bool convertIfThere)
        {
            // lcid, useUniquePermissions and convertIfThere are ignored, so permissions are never
            // broken and no folder is converted. An existing name throws InvalidOperationException
            // here, where SharePoint throws SPException.
            if (Find(url) != null)
                throw new InvalidOperationException("A web named \"" + url + "\" already exists under " + FarmFile.Url(_parent) + ".");
            XElement web = new XElement("web", new XAttribute("id", Guid.NewGuid()), new XAttribute("url", FarmFile.Url(_parent) + "/" + url),
                new XAttribute("title", title), new XAttribute("description", description), template.Element.Elements());
            var ids = web.Descendants().Attributes("id").ToDictionary(a => Guid.Parse(a.Value), a => Guid.NewGuid());
            foreach (XAttribute a in web.Descendants().Attributes("id"))
                a.Value = ids[Guid.Parse(a.Value)].ToString();
            foreach (XAttribute a in web.Descendants("webPart").Attributes().Where(a => a.Name == "list" || a.Name == "view"))
                a.Value = ids[Guid.Parse(a.Value)].ToString("B").ToUpper();
            _parent.Add(web);
            _site.Farm.Save();
            return new SPWeb(_site, web);
        }
    }

    public class SPWebTemplate
    {
        internal readonly XElement Element;

        internal SPWebTemplate(XElement element)
        {
            Element = element;
        }

        public string Name { get { return (string)Element.Attribute("name"); } }
    }

    public class SPWebTemplateCollection : IEnumerable
    {
        private readonly SPWebTemplate[] _templates;

        internal SPWebTemplateCollection(IEnumerable<XElement> templates)
        {
            _templates = templates.Select(t => new SPWebTemplate(t)).ToArray();
        }

        public SPWebTemplate this[string name]
        {
            get
            {
                return _templates.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("There is no web template named \"" + name + "\".");
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _templates.GetEnumerator();
        }
    }

    public class SPList
    {
        private readonly XElement _element;

        internal SPList(XElement element)
        {
            _element = element;
        }

        public string Title { get { return (string)_element.Attribute("title"); } }

        public Guid ID { get { return FarmFile.Id(_element); } }

        public SPView DefaultView { get { return new SPView(_element.Elements("view").First(v => (bool?)v.Attribute("default") == true)); } }

        public SPViewCollection Views { get { return new SPViewCollection(_element); } }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly XElement _web;

        internal SPListCollection(XElement web)
        {
            _web = web;
        }

        public SPList this[string title]
        {
            get
            {
                return new SPList(_web.Elements("list").FirstOrDefault(l => (string)l.Attribute("title") == title)
                    ?? throw new ArgumentException("List \"" + title + "\" does not exist at " + FarmFile.Url(_web) + "."));
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _web.Elements("list").Select(l => new SPList(l)).GetEnumerator();
        }
    }

    public class SPView
    {
        private readonly XElement _element;

        internal SPView(XElement element)
        {
            _element = element;
        }

        public Guid ID { get { return FarmFile.Id(_element); } }
    }

    public class SPViewCollection
    {
        private readonly XElement _list;

        internal SPViewCollection(XElement list)
        {
            _list = list;
        }

        public SPView this[string name]
        {
            get
            {
                return new SPView(_list.Elements("view").FirstOrDefault(v => (string)v.Attribute("name") == name)
                    ?? throw new ArgumentException("View \"" + name + "\" does not exist in list " + (string)_list.Attribute("title") + "."));
            }
        }
    }

    public class SPPropertyBag
    {
        private readonly SPWeb _web;

        internal SPPropertyBag(SPWeb web)
        {
            _web = web;
        }

        public string this[string key]
        {
            get { return (string)_web.Element.Elements("property").FirstOrDefault(p => (string)p.Attribute("key") == key)?.Attribute("value"); }
            set
            {
                _web.Element.Elements("property").Where(p => (string)p.Attribute("key") == key).Remove();
                if (value != null) _web.Element.Add(new XElement("property", new XAttribute("key", key), new XAttribute("value", value)));
            }
        }

        public void Update()
        {
            _web.Farm.Save();
        }
    }

    public class SPGroup
    {
        private readonly SPWeb _web;
        private readonly XElement _element;

        internal SPGroup(SPWeb web, XElement element)
        {
            _web = web;
            _element = element;
        }

        public void AddUser(string loginName, string email, string name, string notes)
        {
            if (!_element.Elements("user").Any(u => string.Equals((string)u.Attribute("login"), loginName, StringComparison.OrdinalIgnoreCase)))
                _element.Add(new XElement("user", new XAttribute("login", loginName), new XAttribute("email", email ?? ""),
                    new XAttribute("name", name ?? ""), new XAttribute("notes", notes ?? "")));
            _web.Farm.Save();
        }
    }

    public class SPUser
    {
        public SPUser(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }

        public override string ToString()
        {
            return LoginName;
        }
    }

    /// <summary>The site and web that the current web request's URL points at, one pair a request.</summary>
    public class SPContext
    {
        private SPContext(string url)
        {
            Site = new SPSite(url);
            Web = Site.OpenWeb();
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                if (http.Items["SPContext"] == null) http.Items["SPContext"] = new SPContext(http.Request.Url.AbsoluteUri);
                return (SPContext)http.Items["SPContext"];
            }
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }

    public static class SPSecurity
    {
        [ThreadStatic]
        internal static bool Elevated;

        public delegate void CodeToRunElevated();

        /// <summary>Objects opened inside the delegate run as SHAREPOINT\system.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            bool was = Elevated;
            Elevated = true;
            try { secureCode(); }
            finally { Elevated = was; }
        }
    }
}
