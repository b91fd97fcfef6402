// Stand-in for SharePoint's web part page model (Microsoft.SharePoint.WebPartPages): the web parts
// of one page of a web in the farm file, and the list view part. Changes are written back at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart : WebPart
    {
        public string ListName { get; set; }

        public string ViewGuid { get; set; }

        public string ZoneID { get; set; }
    }

    internal class StoredWebPart : WebPart { }

    public class SPLimitedWebPartManager : IDisposable
    {
        private readonly SPWeb _web;
        private readonly string _page;
        private readonly Dictionary<WebPart, XElement> _stored = new Dictionary<WebPart, XElement>();

        internal SPLimitedWebPartManager(SPWeb web, string page)
        {
            _web = web;
            _page = page;
        }

        /// <summary>The page's parts as they are now; later changes do not alter a collection already taken.</summary>
        public SPLimitedWebPartCollection WebParts
        {
            get
            {
                var parts = new List<WebPart>();
                foreach (XElement e in _web.Element.Elements("webPart").Where(p => (string)p.Attribute("page") == _page))
                {
                    // A part without a list attribute becomes an empty StoredWebPart that carries
                    // only its title, unlike SharePoint, which returns the page's actual web part
                    // types with their properties.
                    WebPart part = e.Attribute("list") == null ? (WebPart)new StoredWebPart()
                        : new ListViewWebPart { ListName = (string)e.Attribute("list"), ViewGuid = (string)e.Attribute("view"), ZoneID = (string)e.Attribute("zone") };
                    part.Title = (string)e.Attribute("title");
                    _stored[part] = e;
                    parts.Add(part);
                }
                return new SPLimitedWebPartCollection(parts);
            }
        }

        public void DeleteWebPart(WebPart webPart)
        {
            _stored[webPart].Remove();
            _stored.Remove(webPart);
            _web.Farm.Save();
        }

        /// <summary>A list view part with no title takes its list's title.</summary>
        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            var listView = webPart as ListViewWebPart;
            string title = webPart.Title;
            if (listView != null && string.IsNullOrEmpty(title))
                title = _web.Element.Elements("list").Single(l => FarmFile.Id(l) == Guid.Parse(listView.ListName)).Attribute("title").Value;
            var element = new XElement("webPart", new XAttribute("page", _page), new XAttribute("title", title ?? ""));
            if (listView != null)
                element.Add(new XAttribute("list", listView.ListName), new XAttribute("view", listView.ViewGuid));
            _web.Element.Add(element);
            _stored[webPart] = element;
            MoveWebPart(webPart, zoneId, zoneIndex);
        }

        public void MoveWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            _stored[webPart].SetAttributeValue("zone", zoneId);
            _stored[webPart].SetAttributeValue("index", zoneIndex);
            _web.Farm.Save();
        }

        public void Dispose() { }
    }

    public class SPLimitedWebPartCollection
    {
        private readonly List<WebPart> _parts;

        internal SPLimitedWebPartCollection(List<WebPart> parts)
        {
            _parts = parts;
        }

        public int Count { get { return _parts.Count; } }

        public WebPart this[int index] { get { return _parts[index]; } }
    }
}
