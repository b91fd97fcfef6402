using System;

namespace API
{
    class JobServerReport
    {
        [STAThread]
        static void Main(string[] args)
        {
            
            Microsoft.SharePoint.Portal.Topology.TopologyManager tMgr = new Microsoft.SharePoint.Portal.Topology.TopologyManager();

            var rtn = tMgr.Servers;

            foreach (Microsoft.SharePoint.Portal.Topology.Server k in rtn)
            {
                // The printed line never names the server, so several job servers give identical
                // lines.
                if (k.IsJobServer) Console.WriteLine("This Server is a Job Server");
            }

            // Blocks until Enter so the console window stays open for reading.
            Console.ReadLine();
        }
    }
}
