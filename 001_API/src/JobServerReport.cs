/*
 * Prints a fixed line for each SharePoint Portal topology server flagged as a job server, then
 * waits for input.
 */
using System;

namespace API
{
    class JobServerReport
    {
        [STAThread]
        static void Main(string[] args)
        {
            
            Microsoft.SharePoint.Portal.Topology.TopologyManager tMgr = new Microsoft.SharePoint.Portal.Topology.TopologyManager();

            foreach (Microsoft.SharePoint.Portal.Topology.Server server in tMgr.Servers)
            {
                // The message omits the server name, so several job servers print identical lines.
                if (server.IsJobServer) Console.WriteLine("This Server is a Job Server");
            }

            Console.ReadLine();
        }
    }
}
