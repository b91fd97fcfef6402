/*
 * Creates a SharePoint portal TopologyManager object when the program starts.
 */
using Microsoft.SharePoint.Portal.Topology;

namespace API
{
    class Program
    {
        static void Main(string[] args)
        {
            var TopologyManager = new Microsoft.SharePoint.Portal.Topology.TopologyManager();
        }
    }
}
