/*
 * Rebuilds the list view web parts on the home page of class sites as an stsadm command. Run reads
 * the url and level arguments, and IsValid parses the level into the walk depth. Run then opens
 * the site and passes its root web to ProcessWeb. ProcessWeb walks child webs depth first,
 * skipping any whose site-type property is not "Class", and calls RecreatListViewWebparts on each
 * remaining web after its own children. That method replaces the three known list view parts on
 * default.aspx with new ones bound to the web's lists.
 */
namespace Pelvavan.SharePoint.AcademicPortal.AWCustomStsCommands
{
    #region References

    using System;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint.StsAdmin;
    using Microsoft.SharePoint.WebPartPages;
    using Pelvavan.SharePoint.AcademicPortal.BLL;
    using Pelvavan.SharePoint.AcademicPortal.Common;
    using Pelvavan.SharePoint.AcademicPortal.DAL;
    using Microsoft.SharePoint;
    #endregion

    /// <summary>
    /// Fix All Shool Assignment Webs
    /// </summary>
    public class AWASGFixWeb : ISPStsadmCommand
    {
        /// <summary>
        /// The task list
        /// </summary>
        private const string TASK_LIST = "Tasks";

        /// <summary>
        /// Raw "-level" argument text, kept as given until IsValid parses it into _recurssionlevel.
        /// </summary>
        private string _level;

        /// <summary>
        /// Maximum depth of the walk, set only by IsValid, so IsValid must run before ProcessWeb.
        /// </summary>
        private int _recurssionlevel;

        private string _siteUrl = string.Empty;

        private DateTime _elapsedTime;

        private int _numberOErrors;

        /// <summary>
        /// Gets or sets the site url.
        /// </summary>
        /// <value>The site url.</value>
        private string SiteUrl
        {
            get { return this._siteUrl; }
            set { this._siteUrl = value; }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        private string Level
        {
            get { return this._level; }
            set { this._level = value; }
        }

        #region Private Members

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Log(string message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <param name="keyValues">The key values.</param>
        private void GetSettings(StringDictionary keyValues)
        {
            try
            {
                // StringDictionary returns null for an absent key, so a missing argument leaves a
                // null value that IsValid then rejects.
                this.SiteUrl = keyValues["url"];
                this.Level = keyValues["level"];
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("An error occuring in retrieving the arguments." + ex.Message);
            }
        }

        /// <summary>
        /// Determines whether the specified parameter values is valid.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the specified parameter values is valid; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValid()
        {
            int level;

            if (string.IsNullOrEmpty(this.SiteUrl))
            {
                return false;
            }

            // A level that is not an integer, such as "abc" or a missing value, fails validation
            // here.
            if (!int.TryParse(this.Level, out level))
            {
                return false;
            }

            // This side effect is what later steers ProcessWeb, so validation is not a pure check.
            this._recurssionlevel = level;
            return true;
        }

        /// <summary>
        /// Processes the web.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="currentLevel">The current level.</param>
        private void ProcessWeb(SPWeb web, int currentLevel)
        {
            // Only the direct subwebs are read here; deeper webs are reached through the recursive
            // call.
            SPWebCollection collection = web.Webs;

            // Depth 0 means the web passed in is processed itself and its children are left alone.
            if (currentLevel != 0)
            {
                string siteType;

                foreach (SPWeb childSite in collection)
                {
                    // Log Site Url
                    this.Log(string.Format("Processing {0} ", childSite.Url));

                    // The site type is read from the web's property bag under a shared key, and a
                    // web without that entry yields null.
                    siteType = childSite.Properties[Constants.propertyBagSiteType];

                    // A web that is not a class site is skipped along with everything beneath it,
                    // since recursion happens only past this check.
                    if (web.ID == childSite.ID || siteType == null || !siteType.Equals("Class"))
                    {
                        childSite.Dispose();
                        continue;
                    }

                    // With level 2, the walk starts at depth 1, recurses into each class child at
                    // depth 2, and rewrites grandchildren there without going further, because 2 <
                    // 2 is false. A negative level behaves like 1.
                    if (currentLevel < this._recurssionlevel)
                    {
                        this.ProcessWeb(childSite, currentLevel + 1);
                    }

                    // Children are rewritten before their parent, and the root web is never
                    // rewritten when the level is above zero.
                    this.RecreatListViewWebparts(childSite);
                    childSite.Dispose();

                    // Collect garbage objects
                    this.Log("Cleaning up memory....");
                    // A full collection, a wait for finalizers, then a second collection reclaims
                    // what the finalizers released before the next web is opened.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            else
            {
                // Reached only when Run passes depth 0, so the root web is the single web changed.
                this.RecreatListViewWebparts(web);
            }
        }

        private void RecreatListViewWebparts(SPWeb childSite)
        {
            ListViewWebPart wp = null;

            // All three lists are looked up by title before the web part manager is opened, so a
            // lookup failure stops this web before any part is deleted.
            SPList marksAndCommentsList = childSite.Lists["Marks and Comments"];
            SPList studentSubmissionsList = childSite.Lists["Student Submissions"];
            SPList classDiscussionsList = childSite.Lists["Class Discussions"];

            // The manager works on the shared view of default.aspx, so the changes apply to every
            // user of the page.
            using (SPLimitedWebPartManager mgr = childSite.GetLimitedWebPartManager("default.aspx", PersonalizationScope.Shared))
            {
                SPLimitedWebPartCollection lstWebpart = mgr.WebParts;

                // Parts are matched by exact ordinal title, and any list view part with another
                // title is left in place.
                for (int i = 0; i < lstWebpart.Count; i++)
                {
                    if (lstWebpart[i] is ListViewWebPart)
                    {
                        if (0 == string.CompareOrdinal("Marks and Comments", lstWebpart[i].Title))
                        {
                            mgr.DeleteWebPart(lstWebpart[i]);
                            using (wp = new ListViewWebPart())
                            {
                                // The list and view are bound by their GUIDs in braced upper-case
                                // form, for example {0A1B...}.
                                wp.ListName = marksAndCommentsList.ID.ToString("B").ToUpper();
                                wp.ViewGuid = marksAndCommentsList.DefaultView.ID.ToString("B").ToUpper();

                                // The replacement parts go into the "Middle" zone at positions 0,
                                // 1 and 2, in the order marks, submissions, discussions.
                                mgr.AddWebPart(wp, "Middle", 0);
                            }
                        }
                        else if (0 == string.CompareOrdinal("Student Submissions", lstWebpart[i].Title))
                        {
                            mgr.DeleteWebPart(lstWebpart[i]);
                            using (wp = new ListViewWebPart())
                            {
                                wp.ListName = studentSubmissionsList.ID.ToString("B").ToUpper();
                                // Submissions use the view titled "List" rather than the default
                                // view, and discussions use the one titled "Subject".
                                wp.ViewGuid = studentSubmissionsList.Views["List"].ID.ToString("B").ToUpper();

                                mgr.AddWebPart(wp, "Middle", 1);
                            }
                        }
                        else if (0 == string.CompareOrdinal("Class Discussions", lstWebpart[i].Title))
                        {
                            mgr.DeleteWebPart(lstWebpart[i]);
                            using (wp = new ListViewWebPart())
                            {
                                wp.ListName = classDiscussionsList.ID.ToString("B").ToUpper();
                                wp.ViewGuid = classDiscussionsList.Views["Subject"].ID.ToString("B").ToUpper();
                                wp.ZoneID = "Middle";

                                mgr.AddWebPart(wp, "Middle", 2);
                                // The discussions part is placed in "Middle" first and then moved
                                // to position 1 of the "Right" zone.
                                mgr.MoveWebPart(wp, "Right", 1);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Inherited Members

        /// <summary>
        /// Gets the help message.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>The help message</returns>
        public string GetHelpMessage(string command)
        {
            // Shown on the console when the arguments fail validation, with the url and level
            // switches and a sample call.
            var sbHelpMessage = new StringBuilder();
            sbHelpMessage.Append("   -url <site url>" + Environment.NewLine);
            sbHelpMessage.Append("\t   -level <recursion level>" + Environment.NewLine);
            sbHelpMessage.AppendFormat("\nPerfrom various adjustings on the web sites generated by AWASG", Environment.NewLine);
            sbHelpMessage.Append("\n\nExample:" + Environment.NewLine);
            sbHelpMessage.Append("stsadm.exe -o AWASGFixWeb" + Environment.NewLine);
            sbHelpMessage.Append("\t   -url http://portal.example/school/CLASS101" + Environment.NewLine);
            sbHelpMessage.Append("\t   -level 0" + Environment.NewLine);

            return sbHelpMessage.ToString();
        }

        /// <summary>
        /// Runs the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="keyValues">The key values.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        public int Run(string command, StringDictionary keyValues, out string output)
        {
            // Get Parameter Values
            this.GetSettings(keyValues);
            // Initialised before validation because the out parameter must be assigned on every
            // return path.
            output = string.Empty;

            // Check Validity
            if (!this.IsValid())
            {
                output = "Required parameters not supplied or invalid.";
                Console.Out.WriteLine(this.GetHelpMessage(string.Empty));
                // stsadm receives 0 here as on success; invalid input can be told apart only from
                // the output text.
                return 0;
            }

            try
            {
                // Both the site and the root web are disposed when the walk ends, while child webs
                // are disposed inside ProcessWeb.
                using (SPSite site = new SPSite(this.SiteUrl))
                using (SPWeb topLevelWeb = site.OpenWeb())
                {
                    this.Log(string.Format("Processing web {0}", topLevelWeb.Url));

                    // A level of 0 rewrites the web itself; any other starts the walk at depth 1.
                    this.ProcessWeb(topLevelWeb, this._recurssionlevel == 0 ? 0 : 1);
                }

                // On success the output holds only this summary line, appended to an empty string.
                output += "\n\n Total Number Of Errors:" + this._numberOErrors;
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from opening the site or from the walk ends the whole run, and
                // webs already rewritten keep their changes.
                output = "Unhandled error occured: " + ex.Message;
                return 1;
            }
        }

        #endregion
    }
}
