/*
 * Implements an stsadm command that reads queued site-generation tasks from a database and applies
 * them to SharePoint. It creates school sites under the root web and class sites under a school,
 * and adds a user to a school's or class's visitors, members or owners group. Run reads -url and
 * -spexecutionlevel, stops when the feature BLL reports an active job, fetches one table of tasks
 * for the requested levels and dispatches each row by its SPExecutionLevel. Each row gets a status
 * (1 success, 2 error, 3 ignored) and a message, and then the whole table is written back with
 * TasksBatchUpdate. Counters in instance fields add up across fetches and are printed and reset
 * only when a fetch comes back empty.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Web.Configuration;
using Pelvavan.SharePoint.AcademicPortal.Common;
using Pelvavan.SharePoint.AcademicPortal.DAL.SOLRATO;

using Microsoft.SharePoint;
using Microsoft.SharePoint.StsAdmin;
using Microsoft.SharePoint.Administration;
using Pelvavan.SharePoint.AcademicPortal.BLL;
namespace Pelvavan.SharePoint.AcademicPortal.AWCustomStsCommands
{
	public class AWASG:ISPStsadmCommand
	{
        #region privates
        private const string TASK_LIST = "Tasks";
		private string _siteCollectionUrl=string.Empty;
        private string _spExecutionLevel=string.Empty ;
		/// <summary>
		/// A bool field starts false, so on a new instance the first empty fetch still runs the
		/// task distributor. ResetCounters sets it true, so a later empty fetch skips the
		/// distributor until rows are seen again.
		/// </summary>
		private bool _IsTasksTableEmpty;
		/// <summary>
		/// These counters hold totals since the last ResetCounters, not per fetch; each fetched
		/// table's row count is added to this one.
		/// </summary>
		private long _lngTotalNumOfRecsInThisBatch;
		private long _lngTotalNumOfRecsWithErrorInThisBatch;
		private long _lngTotalNumOfRecsWithSuccessInThisBatch;
		private long _lngTotalNumOfRecsWithIgnorInThisBatch;
        #endregion
		

		private string SiteCollectionUrl
		{
		   get{return _siteCollectionUrl;}
		   set{_siteCollectionUrl=value;}
		}
        public string SpExecutionLevel
        {
            get { return _spExecutionLevel; }
            set { _spExecutionLevel = value; }
        }

		private void ResetCounters()
		{
			_IsTasksTableEmpty=true;
			_lngTotalNumOfRecsInThisBatch=0;
			_lngTotalNumOfRecsWithErrorInThisBatch=0;
			_lngTotalNumOfRecsWithSuccessInThisBatch=0;
			_lngTotalNumOfRecsWithIgnorInThisBatch=0;
		}
		private void Log(string message)
		{
			Console.Out.Write("\n\n"+message);
		}

		/// <summary>
		/// StringDictionary stores its keys in lowercase, so the "-SPExecutionLevel" switch shown
		/// in the help matches "spexecutionlevel". A missing switch yields null rather than
		/// throwing, and IsValid then rejects it.
		/// </summary>
		private void GetSettings(StringDictionary keyValues)
		{
			try
			{
				SiteCollectionUrl = keyValues["url"];
                SpExecutionLevel = keyValues["spexecutionlevel"];
			}
			catch(Exception ex)
			{
				Console.Out.WriteLine("An error occuring in retrieving the arguments." + ex.Message);
			}
		}

		/// <summary>
		/// A non-numeric or empty entry, such as in "1,x" or "1,2,", makes the list invalid.
		/// </summary>
		private bool IsValid()
		{
			if (string.IsNullOrEmpty(SiteCollectionUrl) || string.IsNullOrEmpty(SpExecutionLevel))
				return false;

            int level;
            // int.TryParse allows surrounding whitespace, so "1, 2" passes. Negative or unmatched
            // numbers also pass here and only reach the default case later.
            foreach (string value in SpExecutionLevel.Split(','))
            {
                if (!int.TryParse(value, out level))
                    return false;
            }
				return true;
		}

		public string GetHelpMessage(string command)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("-url <site collection url>" + Environment.NewLine);
            sb.Append("-spexecutionlevel <specifies object types to process>" + Environment.NewLine);

			sb.AppendFormat(@"{0}Academic Workspace Auto Site Generator creates sites and transfers users.{0}{0}", Environment.NewLine);
			sb.Append("Example:" + Environment.NewLine);
		    sb.Append("Only Create Schools and Transfer School visitor"+ Environment.NewLine);
			sb.Append("stsadm.exe -o AWASG" + Environment.NewLine);
            sb.Append("\t   -url http://AWPortal -SPExecutionLevel 1,2" + Environment.NewLine);
            sb.Append("Creates everything" + Environment.NewLine);
			sb.Append("stsadm.exe -o AWASG" + Environment.NewLine);
            sb.Append("\t   -url http://AWPortal -SPExecutionLevel 1,2,3,4,5,6,7,8" + Environment.NewLine);
		    sb.Append("Only Creates classes"+ Environment.NewLine);
			sb.Append("stsadm.exe -o AWASG" + Environment.NewLine);
            sb.Append("\t   -url http://AWPortal -SPExecutionLevel 6" + Environment.NewLine);

			return sb.ToString();
		}

		/// <summary>
		/// Returns 0 for a missing parameter, for an active job and for a finished batch. It
		/// returns 1 only when an exception reaches the outer catch, including a failed batch
		/// update.
		/// </summary>
		public int Run(string command, StringDictionary keyValues, out string output)
		{
			SPSite sc = null;
			SPWeb rootweb = null;
			SPWeb subsite = null;
			SPWeb subsubsite=null;
			TasksDataTable origTable=null;

			GetSettings(keyValues);

			output = string.Empty;

			if (!IsValid())
			{
				output = "Required parameters not supplied or invalid.";
				Console.Out.WriteLine(GetHelpMessage(string.Empty));
				return 0;
			}

			
			try
			{
				sc = new SPSite(SiteCollectionUrl);
				rootweb = sc.RootWeb;
				SPWebApplication webApp=sc.WebApplication;
			    AccessWebConfig webConfig=new AccessWebConfig(webApp ,"/");
                AWASGFeatureBLL featureBLL=new AWASGFeatureBLL(webConfig.ConnectionString);
                // This check runs after the site is opened, so the finally block still disposes
                // the site on this early return.
                if (featureBLL.GetActiveJobsCount()>0)
                {
                    output = "There is already one AWASG job running.You cannot have two processes at the same time";
                    return 0;
                }
               

                SPWebTemplateCollection wtc = sc.GetCustomWebTemplates(1033);
              
				AWTimerJobsBLL tasksDal=new AWTimerJobsBLL(webConfig.ConnectionString);
				
				// The body runs once per Run, so each call handles a single fetch; both continue
				// and break end the command.
				for (int i=0;i<1;i++)
				{
                    Log("Cleaning up memory.It may take sometime.....");
					// Collect, wait for finalizers, then collect again, so objects whose
					// finalizers ran after the first pass are reclaimed in the second.
					GC.Collect();
					GC.WaitForPendingFinalizers(); 
					GC.Collect(); 
					
					Log("*"+"Retriving next batch 10");
					

					// SpExecutionLevel is passed as the raw comma list, for example "1,2".
					origTable=tasksDal.GetTasks(100,SpExecutionLevel);
					
					Log("Executing tasks in the bacth...");
					if (origTable.Rows.Count==0)
					{
						// The distributor and the summary run only after at least one non-empty
						// fetch since the last reset, or on a new instance.
						if (_IsTasksTableEmpty==false)
						{
							//run Task Distributor
							tasksDal.TaskDistributor();

							Log("--Result--");
							Log(string.Format("Operation completed successfully via STSADM on:{0}\n\nTotal Number of tasks in this operation:{1}\n\nSuccessfully processed tasks:{2}" +
								"\n\nIgnored tasks:{3}\n\nTasks with error:{4}\n\n",DateTime.Now.ToString (),_lngTotalNumOfRecsInThisBatch,_lngTotalNumOfRecsWithSuccessInThisBatch,_lngTotalNumOfRecsWithIgnorInThisBatch,_lngTotalNumOfRecsWithErrorInThisBatch ));
                            ResetCounters(); 
							break;
						}
						origTable.Dispose();
						continue;

					}
					_IsTasksTableEmpty=false;
					_lngTotalNumOfRecsInThisBatch+=origTable.Rows.Count;
					// Each row has its own try, so a failure marks only that row with status 2 and
					// processing moves on. The table is written back after every row has been
					// handled.
					foreach(TasksRow row in origTable.Rows)
					{
						try
						{
							// Levels 1–4 work on a school web directly under the root web, found
							// by SiteCode. Levels 5–8 find the school by ParentSiteCode and then
							// the class web beneath it by SiteCode. Levels 1 and 5 create the web;
							// 2/6 add visitors, 3/7 members and 4/8 owners.
							switch (row.SPExecutionLevel)
							{
								case 1:
									subsite=SharePointHelper.AddSubSite("School",rootweb,row.SiteCode,"N/A",row.ActiveYear ,row.SiteCode,row.SPSiteTitle ,"This is a programmatically created school.",1033,wtc[webConfig.SchoolTemplateName],false,false); //1033 is English locale
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage =String.Format("School site {0} was successfully created.",subsite.Url );

									subsite.Close();
									break;
								case 2:
									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsite,SharePointHelper.AssociatedGroupTypeEnum.Visitors,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");							
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("School visitor {0} was transferred to {1}.",row.SPUser,subsite.Url );

									subsite.Close();
									break;
								case 3:
									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsite,SharePointHelper.AssociatedGroupTypeEnum.Members,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");							
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("School member {0} was transferred to {1}.",row.SPUser,subsite.Url );

									subsite.Close();
									break;
								case 4:
									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsite,SharePointHelper.AssociatedGroupTypeEnum.Owners,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");							
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("School owner {0} was transferred to {1}.",row.SPUser,subsite.Url );

									subsite.Close();
									break;
								case 5:

									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.ParentSiteCode)];
									subsubsite=SharePointHelper.AddSubSite("Class",subsite,row.ParentSiteCode ,row.SiteCode ,row.ActiveYear  ,row.SiteCode,row.SPSiteTitle,"This is a programmatically created class.",1033,wtc[webConfig.ClassTemplateName] ,false ,false);
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage =String.Format("Class site {0} was successfully created.",subsubsite.Url );

									subsubsite.Close();
									subsite.Close();
									break;
								case 6:

									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.ParentSiteCode)];
									subsubsite=subsite.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsubsite,SharePointHelper.AssociatedGroupTypeEnum.Visitors,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");							
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("Class visitor {0} was transferred to {1}",row.SPUser,subsubsite.Url );
									subsite.Close();
									subsubsite.Close();
									break;
								case 7:

									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.ParentSiteCode)];
									subsubsite=subsite.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsubsite,SharePointHelper.AssociatedGroupTypeEnum.Members,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("Class member {0} was transferred to {1}",row.SPUser,subsubsite.Url );

									subsite.Close();
									subsubsite.Close();
									break;
								case 8:

									subsite=rootweb.Webs[SharePointHelper.RegexSPSiteUrl(row.ParentSiteCode)];
									subsubsite=subsite.Webs[SharePointHelper.RegexSPSiteUrl(row.SiteCode)];
									SharePointHelper.AddUser(subsubsite,SharePointHelper.AssociatedGroupTypeEnum.Owners,webConfig.DomainName,row.SPUser ,null ,null,"This is a programmatically transferred user");							
									row.StatusID=1;
									_lngTotalNumOfRecsWithSuccessInThisBatch++;
									row.ExecutionMessage=String.Format("Class owner {0} was transferred to {1}",row.SPUser,subsubsite.Url );

									subsite.Close();
									subsubsite.Dispose();//It's owner,so we should just dispose it.
									break;
                                
								// A level with no case, for example 9, is counted as ignored with
								// status 3 rather than as an error.
								default:
									row.StatusID=3;
									row.ExecutionMessage=Constants.AWTimerJobsMsgExecutionLevelIgnor;
									_lngTotalNumOfRecsWithIgnorInThisBatch++;
									break;
							}
							Log(row.ExecutionMessage);
								
						}
						catch (Exception ex)
						{
							// A web this row opened before failing is released as the case would have.
							if (subsite!=null) subsite.Close();
							if (subsubsite!=null) subsubsite.Close();
							// The exception message and stack trace are stored on the row so that
							// the batch update saves them with the error status.
							row.StatusID=2;
							_lngTotalNumOfRecsWithErrorInThisBatch++;
							row.ExecutionMessage=ex.Message;
							Log("Error:"+row.ExecutionMessage);
							row.ExecutionNote=ex.StackTrace;
						}
					}
					try
					{
						// The fetch size from web.config is passed here; it is separate from the
						// 100 passed to GetTasks.
						tasksDal.TasksBatchUpdate(origTable,webConfig.TasksFetchSize );
					}
					catch (Exception ex)
					{
						// Wrapping the exception sends it to the outer catch, so Run returns 1
						// with this message and the rows' statuses are not saved.
						throw new ApplicationException("Synchronization between sharepoint and database is broken.It's higly recommanded to solve this issue first.", ex);
					}
					origTable.Dispose();
				}

                return 0;
			}
			catch (Exception e)
			{
				// Only the message reaches the caller; the stack trace is dropped.
				output = "Unhandled error occured: " + e.Message;
			    return 1;
			}
			finally
			{
				try
				{
					// rootweb is null if opening the site failed. The empty catch keeps that from
					// hiding the output message.
					rootweb.Dispose();
					sc.RootWeb.Dispose();
					sc.Dispose();
				}
				catch { }
            }
        }
	}
}
