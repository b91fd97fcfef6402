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
                foreach (SPWebApplication a in svc.WebApplications)
                {
                    if (!a.IsAdministrationWebApplication)
                    {
                        // No newline here, so the first database count shares the name's line;
                        // with no databases, the next application's name continues this line.
                        Trace.Write(a.DisplayName + ":");
                        SPContentDatabaseCollection dbs = a.ContentDatabases;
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
