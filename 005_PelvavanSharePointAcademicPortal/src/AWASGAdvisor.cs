/*
 * Checks whether a site collection is ready for site generation. Run opens the site, and then
 * ProcessWebApplication reads the web application's web.config and walks seventeen numbered steps.
 * The steps cover the connection string, the Tasks list on the root web, boolean and integer app
 * settings, custom templates and the execution level sequence. Missing lists or templates and bad
 * booleans add to the error count, and a fetch size above 100 adds a warning. A step that throws,
 * such as a missing key or non-numeric text, stops the remaining steps and makes Run return 1.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using Microsoft.SharePoint;
using System.Configuration;
using System.Web.Configuration;
using Microsoft.SharePoint.StsAdmin;
using Microsoft.SharePoint.Administration;
using Pelvavan.SharePoint.AcademicPortal.Common;
using Pelvavan.SharePoint.AcademicPortal.BLL;
namespace Pelvavan.SharePoint.AcademicPortal.AWCustomStsCommands
{
	/// <summary>
	/// Stsadm command that checks whether a site collection is ready for site generation. Problems
	/// are counted as errors or warnings and printed to the console. The exit code is 0 unless the
	/// check itself fails; the counts are only in the output text.
	/// </summary>
	public class AWASGAdvisor:ISPStsadmCommand
	{
        #region privates
        private const string TASK_LIST = "Tasks";
		private string _siteCollectionUrl=string.Empty;
		private string _connectionString;
        private string _tasksFetchSize;
        private string _spExecutionLevel;
		private string _createBatchResultInTaskList;
        private string _loadTestDataOnFeatureActivated;
		private string _rollBackDataOnFeatureDeactivating;
		private string _deleteAllOnFeatureDeactivating;
		private string _membershipManagerWebPartTitle;
		private string _subsiteCreatorWebPartTitle;
		private string _domainName;
		private string _schoolTemplateName;
		private string _classTemplateName;
		private string _wikiTemplateName;
		private string _projectWSTemplateName;
		private string _blogTemplateName;
		/// <summary>
		/// These counts are instance fields that are never reset, so running twice on the same
		/// instance adds to the earlier totals.
		/// </summary>
		private int _numberOWarnings;
		private int _numberOErrors;
		#endregion
		

		private string SiteCollectionUrl
		{
		   get{return _siteCollectionUrl;}
		   set{_siteCollectionUrl=value;}
		}

		/// <summary>
		/// Titles are compared without regard to case. Each matching list logs a found line, and an
		/// error is counted only when no list matches.
		/// </summary>
		private void GetListByName(SPWeb web,string listName)
		{
			bool ListFoundFlag=false;
			foreach(SPList list in web.Lists)
			{
				if(list.Title.ToLower()==listName.ToLower())
				{
					Log("\n\n\t   "+listName+String.Format(" list was found in ({0}).\n",web.Url));
					ListFoundFlag=true;
				}
			}
			if (ListFoundFlag==false)
			{
				Log("\n\n\t  Error:"+listName+String.Format(" list was not found in ({0}).\n",web.Url));
				_numberOErrors++;
			}

		}
		/// <summary>
		/// Nothing from GetTasks is checked: success means the call did not throw. An exception
		/// goes up to Run, which returns 1.
		/// </summary>
		private void CheckConnectionString(string conn)
		{
			Log("\n\n\t  Connecting to database...");
			AWTimerJobsBLL bll = new AWTimerJobsBLL(conn);
			bll.GetTasks(10,"1");
		}
		private void CheckTemplateExistance(SPWebTemplateCollection wtc,string TemplateName)
		{
			bool templateExistFlg=false;
			foreach(SPWebTemplate wt in wtc)
			{
				// The configured name is compared with ".stp" appended, so a setting of "School"
				// matches a template named "school.stp".
				if(wt.Name.ToLower()==TemplateName.ToLower()+".stp")
				{
					templateExistFlg=true;
					Log("\n\n\t   "+TemplateName+ " was found in the specified site collection.\n\n");
				}
			}
			if (templateExistFlg==false)
			{
				Log("\n\n\t  Error:"+TemplateName+ " was not found.\n\n");
				_numberOErrors++;
			}
		}
		/// <summary>
		/// Only "true" or "false" in any case is accepted. A missing key never reaches this method,
		/// because reading .Value of a missing setting throws first.
		/// </summary>
		private void TestBoolValue(string value)
		{
			Log("\n\n\t   Coverting the key value to boolean...");
			if((value.ToUpper().Equals("TRUE")) || (value.ToUpper().Equals("FALSE")))
			{
				Log("Success\n\n");
				return;
			}
			else
			{
				Log("\n\n\t  Error:Value of this key is not valid.\n\n");
				_numberOErrors++;
				return;
			}
		}
		private void TestIntValue(string value)
		{
			Log("\n\n\t   Coverting the key value to integer...");
			// int.Parse throws on non-numeric text, which ends the whole check with code 1 instead
			// of counting an error. Values up to 100 pass, including zero and negatives, while 150
			// adds one warning.
			int intValue=int.Parse(value);
            if (intValue > 100)
            {
				Log("\n\n\t  Warning:Greater than 100 is not recommanded for AWASC_TasksFetchSize.\n\n");
				_numberOWarnings++;
                return;
            }
			Log("Success\n\n");
			return;
		}
		private void ProcessWebApplication(SPWebApplication webApp, SPWeb rootweb, SPWebTemplateCollection wtc)
		{
			Log(string.Format("1)  Opening web.config of {0}...",webApp.Name));
			// Opens the web.config at the root path of the IIS site whose name is the web
			// application's name.
			Configuration config=WebConfigurationManager.OpenWebConfiguration("/",webApp.Name);
			Log("Success\n\n");
			
			Log("2)  Processing Connection String Key\n");
			// A missing connection string entry makes the indexer return null, and reading
			// .ConnectionString then throws.
			_connectionString=config.ConnectionStrings.ConnectionStrings[Constants.SOLRATOPortalConnStrName].ConnectionString;
			CheckConnectionString(_connectionString);
			Log("Success\n\n");
			
			Log("3)  Processing App Seetings of web.config file...");
			AppSettingsSection appSection=(AppSettingsSection)config.GetSection("appSettings");
			Log("Success\n\n");
			
			Log("4)  Processing AWASC_CreateBatchResultInTaskList Key");
			_createBatchResultInTaskList=appSection.Settings[Constants.AWASC_CreateBatchResultInTaskList].Value;
			// The Tasks list check runs under step 4 and counts its own error apart from the
			// boolean check.
			GetListByName(rootweb,TASK_LIST);
			TestBoolValue(_createBatchResultInTaskList);

			Log("5)  Processing AWASC_LoadTestDataOnFeatureActivated Key");
			_loadTestDataOnFeatureActivated=appSection.Settings[Constants.AWASC_LoadTestDataOnFeatureActivated].Value;
			TestBoolValue(_loadTestDataOnFeatureActivated);
			
			Log("6)  Processing AWASC_DeleteAllOnFeatureDeactivating Key");
			_deleteAllOnFeatureDeactivating=appSection.Settings[Constants.AWASC_DeleteAllOnFeatureDeactivating].Value;
			TestBoolValue(_deleteAllOnFeatureDeactivating);
			
			Log("7)  Processing AWASC_RollBackDataOnFeatureDeactivating key");
			_rollBackDataOnFeatureDeactivating=appSection.Settings[Constants.AWASC_RollBackDataOnFeatureDeactivating].Value;
			TestBoolValue(_rollBackDataOnFeatureDeactivating);

			Log("8)  Processing AWASC_DomainName Key...");
			_domainName=appSection.Settings[Constants.AWASC_DomainName].Value;
			Log("Success\n\n");

			Log("9)  Processing AWASC_MembershipManagerWebPartTitle Key...");
			_membershipManagerWebPartTitle=appSection.Settings[Constants.AWASC_MembershipManagerWebPartTitle].Value;
			Log("Success\n\n");

			Log("10) Processing AWASC_SubsiteCreatorWebPartTitle Key...");
			_subsiteCreatorWebPartTitle=appSection.Settings[Constants.AWASC_SubsiteCreatorWebPartTitle].Value;
			Log("Success\n\n");

			Log("11) Processing AWASC_SchoolTemplateName Key");
			_schoolTemplateName=appSection.Settings[Constants.AWASC_SchoolTemplateName].Value;
			CheckTemplateExistance(wtc,_schoolTemplateName);

			Log("12) Processing AWASC_ClassTemplateName Key");
			_classTemplateName=appSection.Settings[Constants.AWASC_ClassTemplateName].Value;
			CheckTemplateExistance(wtc,_classTemplateName);

			Log("13) Processing AWASC_BlogTemplateName Key");
			_blogTemplateName=appSection.Settings[Constants.AWASC_BlogTemplateName].Value;
			CheckTemplateExistance(wtc,_blogTemplateName);

			Log("14) Processing AWASC_ProjectWSTemplateName key");
			_projectWSTemplateName=appSection.Settings[Constants.AWASC_ProjectWSTemplateName].Value;
			CheckTemplateExistance(wtc,_projectWSTemplateName);

			Log("15) Processing AWASC_WikiTemplateName key");
			_wikiTemplateName=appSection.Settings[Constants.AWASC_WikiTemplateName].Value;
			CheckTemplateExistance(wtc,_wikiTemplateName);

			Log("16) Processing AWASC_TasksFetchSize Key");
			_tasksFetchSize=appSection.Settings[Constants.AWASC_TasksFetchSize].Value;
			TestIntValue(_tasksFetchSize);
            
            Log("17) Processing AWASC_SPExecutionLevelSeq Key...");
            _spExecutionLevel=appSection.Settings[Constants.AWASC_SPExecutionLevelSeq].Value;
            // Every entry must parse; for example, "1,2,x" throws on "x" and aborts the check. No
            // error is counted, and "Success" is logged only when all entries parse.
            foreach (string value in _spExecutionLevel.Split(','))
            {
                int.Parse(value);
            }
            Log("Success\n\n");
		}

		/// <summary>
		/// No line break is added here; each message carries its own leading and trailing breaks.
		/// </summary>
		private void Log(string message)
		{
			Console.Out.Write(message);
		}

		private void GetSettings(StringDictionary keyValues)
		{
			try
			{
				SiteCollectionUrl = keyValues["url"];
			}
			catch(Exception ex)
			{
				Console.Out.WriteLine("An error occuring in retrieving the arguments." + ex.Message);
			}
		}

		/// <summary>
		/// Only the URL is required by this command.
		/// </summary>
		private bool IsValid()
		{
			if (string.IsNullOrEmpty(SiteCollectionUrl))
				return false;
			else
				return true;
		}

		public string GetHelpMessage(string command)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("-url <site collection url>" + Environment.NewLine);
            
            sb.AppendFormat(@"{0}Academic Workspace Auto Site Generator Advisor validates that a site collection is ready for the site seneration process.{0}{0}", Environment.NewLine);
            sb.Append("Example:" + Environment.NewLine);
			sb.Append("stsadm.exe -o AWASGAdvisor" + Environment.NewLine);
			sb.Append("\t   -url http://AWPortal" + Environment.NewLine);

			return sb.ToString();
		}

		/// <summary>
		/// Returns 1 when the check fails; a success and a missing parameter both return 0 and are
		/// distinguished only by the output text.
		/// </summary>
		public int Run(string command, StringDictionary keyValues, out string output)
		{
			GetSettings(keyValues);

			output = string.Empty;

			if (!IsValid())
			{
				output = "Required parameters not supplied or invalid.";
				Console.Out.WriteLine(GetHelpMessage(string.Empty));
				return 0;
			}

			SPSite sc = null;
			SPWeb rootweb = null;
			
			try
			{
				sc = new SPSite(SiteCollectionUrl);
				rootweb = sc.RootWeb;
				SPWebTemplateCollection wtc=sc.GetCustomWebTemplates(1033);
				// The totals are appended only after ProcessWebApplication returns, so an
				// exception there leaves output with just the error message and no counts.
				ProcessWebApplication(sc.WebApplication,rootweb,wtc);   
				output +="\n\n Total Number Of Errors:"+_numberOErrors;
				output +="\n\n Total Number Of Warnings:"+_numberOWarnings;
				return 0;
			}
			catch (Exception e)
			{
				output = "Unhandled error occured: " + e.Message;
				return 1;
			}
			finally
			{
				try
				{
					// Disposal errors are swallowed so that they cannot replace the return value
					// and output set above.
					rootweb.Dispose();
					sc.RootWeb.Dispose();
					sc.Dispose();
				}
				catch { }
			}
		}
	}
}
