/*
 * Implements an stsadm command that reads a site address from the "url" argument, opens that site
 * and the web the address points to, and writes the URL of that web and each of its direct child
 * webs to the console. Run drives the sequence: GetSettings fills SiteUrl, IsValid checks it, and
 * ProcessWeb then walks one level of child webs. The outcome goes back as an integer result plus
 * an output string.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.StsAdmin;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace SolleRex.SharePoint.AWCustomStsCommands
{
    public class AWASGFixWeb : ISPStsadmCommand
    {
        private string _siteUrl = string.Empty;
        private string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }
        
        private void Log(String message)
        {
            Console.Out.WriteLine(message);
        }

        private void GetSettings(StringDictionary keyValues)
        {
            try
            {
                // StringDictionary matches keys without regard to case and yields null for an
                // absent key, which IsValid then turns away.
                SiteUrl = keyValues["url"];
            }
            catch (Exception E)
            {
                Console.Out.WriteLine("An error occuring in retrieving the arguments." + E.Message);
            }
        }

        private bool IsValid()
        {
            if (String.IsNullOrEmpty(SiteUrl))
                return false;
            else
                return true;
        }
    
        /// <summary>
        /// Only the immediate children in web.Webs are visited, not deeper levels; each child is
        /// disposed right after logging, while the parent web stays owned by Run.
        /// </summary>
        private void ProcessWeb(SPWeb web)
        {
            foreach (SPWeb subWeb in web.Webs)
            {
                Log(string.Format("Processing sub web {0} ", subWeb.Url));
                subWeb.Dispose();
            }
        }
        
        public String GetHelpMessage(String command)
        {
            StringBuilder help = new StringBuilder();
            help.Append("   -url <site url>" + Environment.NewLine);
            help.AppendFormat("\nPerfrom various adjustings on the web sites", Environment.NewLine);
            help.Append("\n\nExample:" + Environment.NewLine);
            help.Append("stsadm.exe -o AWASGFixWeb" + Environment.NewLine);
            help.Append("\t   -url http://demo-host.example:48279" + Environment.NewLine);

            return help.ToString();
        }
        
        public Int32 Run(String command, StringDictionary keyValues, out String output)
        {
            GetSettings(keyValues);
            // Assigned before validation so the out parameter has a value on every return path.
            output = String.Empty;
            if (!IsValid())
            {
                output = "Required parameters not supplied or invalid.";
                Console.Out.WriteLine(GetHelpMessage(String.Empty));
                // A missing url still returns 0, like success, with the reason only in output.
                return 0;
            }

            try
            {
                // OpenWeb opens the web the url points to; the web and its SPSite are both disposed here.
                using (SPSite site = new SPSite(SiteUrl))
                using (SPWeb web = site.OpenWeb())
                {
                    Log(String.Format("Processing web {0}", web.Url));
                    ProcessWeb(web);
                }
                return 0;
            }
            catch (Exception e)
            {
                // Any failure while opening or listing the site ends up here, with its message text
                // and a non-zero result passed back to the caller.
                output = ("Unhandled error occured: " + e.Message);
                return 1;
            }
        }
    }
}
