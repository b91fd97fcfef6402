/*
 * Each constant is a plain string that the code elsewhere matches by value. AccessWebConfig uses
 * the connection string name and the AWASC_ keys to read web.config. SharePointHelper.AddSubSite
 * stores a subsite's type, codes and year under the property bag keys. Renaming a value therefore
 * breaks lookups in existing web.config files and in webs already created.
 */
namespace Pelvavan.SharePoint.AcademicPortal.Common
{
	/// <summary>
	/// Names of the web.config keys, the connection string and the property bag entries, and the
	/// fixed task messages.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// Must match the name of an entry under connectionStrings in the web application's
		/// web.config, because AccessWebConfig.ConnectionString indexes by it.
		/// </summary>
		public const string SOLRATOPortalConnStrName = "SOLRATOPortal";

		public const string AWASC_CreateBatchResultInTaskList = "AWASC_CreateBatchResultInTaskList";
		public const string AWASC_LoadTestDataOnFeatureActivated = "AWASC_LoadTestDataOnFeatureActivated";
		public const string AWASC_DeleteAllOnFeatureDeactivating = "AWASC_DeleteAllOnFeatureDeactivating";
		public const string AWASC_RollBackDataOnFeatureDeactivating = "AWASC_RollBackDataOnFeatureDeactivating";
		public const string AWASC_DomainName = "AWASC_DomainName";
		public const string AWASC_MembershipManagerWebPartTitle = "AWASC_MembershipManagerWebPartTitle";
		public const string AWASC_SubsiteCreatorWebPartTitle = "AWASC_SubsiteCreatorWebPartTitle";
		public const string AWASC_SchoolTemplateName = "AWASC_SchoolTemplateName";
		public const string AWASC_ClassTemplateName = "AWASC_ClassTemplateName";
		public const string AWASC_BlogTemplateName = "AWASC_BlogTemplateName";
		public const string AWASC_ProjectWSTemplateName = "AWASC_ProjectWSTemplateName";
		public const string AWASC_WikiTemplateName = "AWASC_WikiTemplateName";
		public const string AWASC_TasksFetchSize = "AWASC_TasksFetchSize";
		public const string AWASC_SPExecutionLevelSeq = "AWASC_SPExecutionLevelSeq";

		/// <summary>
		/// Webs created before a change to any of these four keys keep their values under the old
		/// keys, so reads with the new keys find nothing.
		/// </summary>
		public const string propertyBagSiteType = "AWSiteType";
		public const string propertyBagSchoolCode = "AWSchoolCode";
		public const string propertyBagClassCode = "AWClassCode";
		public const string propertyBagActiveYear = "AWActiveYear";

		public const string AWTimerJobsMsgExecutionLevelIgnor = "The execution level of this task is not handled by AWASG, so the task was ignored.";
	}
}
