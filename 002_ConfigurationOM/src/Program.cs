/*
 * Lists, for every non-administration web application in the local SharePoint farm, its display
 * name and each content database's warning site count, writing them to the trace listeners.
 */
using Microsoft.SharePoint.Administration;
using System.Diagnostics;

namespace ConfigurationOM
{
    class Program
    {
        static void Main(string[] args)
        {
            SPWebServiceCollection services = new SPWebServiceCollection(SPFarm.Local);
            foreach (SPWebService svc in services)
            {
                foreach (SPWebApplication webApp in svc.WebApplications)
                {
                    if (!webApp.IsAdministrationWebApplication)
                    {
                        // Write adds no line break, so the first count lands on the name's line.
                        Trace.Write(webApp.DisplayName + ":");
                        SPContentDatabaseCollection dbs = webApp.ContentDatabases;
                        foreach (SPContentDatabase db in dbs)
                        {
                            Trace.WriteLine(db.WarningSiteCount);
                        }
                    }
                }
            }
        }
    }
}
