// Stand-in for SharePoint's configuration object model (Microsoft.SharePoint.Administration,
// .Portal.Topology) and stsadm's command interface (.StsAdmin): only the members the parts call,
// read from the farm file that SP_FARM names.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        internal readonly XElement Element;

        private SPFarm(XElement element)
        {
            Element = element;
        }

        public static SPFarm Local { get { return new SPFarm(FarmFile.Open().Doc.Root); } }
    }

    public class SPWebServiceCollection : IEnumerable
    {
        private readonly SPFarm _farm;

        public SPWebServiceCollection(SPFarm farm)
        {
            _farm = farm;
        }

        public IEnumerator GetEnumerator()
        {
            return _farm.Element.Elements("webService").Select(s => new SPWebService(s)).GetEnumerator();
        }
    }

    public class SPWebService
    {
        private readonly XElement _element;

        internal SPWebService(XElement element)
        {
            _element = element;
        }

        public IEnumerable<SPWebApplication> WebApplications
        {
            get { return _element.Elements("webApplication").Select(a => new SPWebApplication(a)); }
        }
    }

    public class SPWebApplication
    {
        private readonly XElement _element;

        internal SPWebApplication(XElement element)
        {
            _element = element;
        }

        public string Name { get { return (string)_element.Attribute("name"); } }

        public string DisplayName { get { return (string)_element.Attribute("displayName"); } }

        public bool IsAdministrationWebApplication { get { return (bool?)_element.Attribute("admin") == true; } }

        public SPContentDatabaseCollection ContentDatabases { get { return new SPContentDatabaseCollection(_element); } }
    }

    public class SPContentDatabaseCollection : IEnumerable
    {
        private readonly XElement _webApplication;

        internal SPContentDatabaseCollection(XElement webApplication)
        {
            _webApplication = webApplication;
        }

        public IEnumerator GetEnumerator()
        {
            return _webApplication.Elements("contentDatabase").Select(d => new SPContentDatabase(d)).GetEnumerator();
        }
    }

    public class SPContentDatabase
    {
        private readonly XElement _element;

        internal SPContentDatabase(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// A database element without warningSiteCount makes this cast throw ArgumentNullException,
        /// unlike SharePoint, where the property always returns an int.
        /// </summary>
        public int WarningSiteCount { get { return (int)_element.Attribute("warningSiteCount"); } }
    }
}

namespace Microsoft.SharePoint.Portal.Topology
{
    public class TopologyManager
    {
        public IEnumerable<Server> Servers
        {
            get { return FarmFile.Open().Doc.Root.Elements("server").Select(s => new Server(s)).ToList(); }
        }
    }

    public class Server
    {
        private readonly XElement _element;

        internal Server(XElement element)
        {
            _element = element;
        }

        public bool IsJobServer { get { return (bool?)_element.Attribute("jobServer") == true; } }
    }
}

namespace Microsoft.SharePoint.StsAdmin
{
    /// <summary>A command that stsadm runs by the name it is registered under.</summary>
    public interface ISPStsadmCommand
    {
        string GetHelpMessage(string command);

        int Run(string command, StringDictionary keyValues, out string output);
    }
}
