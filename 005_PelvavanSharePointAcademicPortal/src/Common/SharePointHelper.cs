using System.Text.RegularExpressions;
using Microsoft.SharePoint;

namespace Pelvavan.SharePoint.AcademicPortal.Common
{
	public class SharePointHelper
	{
		public enum AssociatedGroupTypeEnum
		{
			Visitors,
			Members,
			Owners
		}

		/// <summary>
		/// The URL name of the web for a site code: every character other than a letter, a digit,
		/// '-' or '_' becomes '_'. The same name creates the web and later finds it.
		/// </summary>
		public static string RegexSPSiteUrl(string siteCode)
		{
			return Regex.Replace(siteCode.Trim(), "[^A-Za-z0-9_-]", "_");
		}

		/// <summary>
		/// Creates the child web named after siteCode from the template, and records in its property
		/// bag the site type ("School" or "Class"), the school and class codes and the year.
		/// </summary>
		public static SPWeb AddSubSite(string siteType, SPWeb parentWeb, string schoolCode, string classCode, string activeYear,
			string siteCode, string title, string description, uint lcid, SPWebTemplate template, bool useUniquePermissions, bool convertIfThere)
		{
			SPWeb web = parentWeb.Webs.Add(RegexSPSiteUrl(siteCode), title, description, lcid, template, useUniquePermissions, convertIfThere);
			web.Properties[Constants.propertyBagSiteType] = siteType;
			web.Properties[Constants.propertyBagSchoolCode] = schoolCode;
			web.Properties[Constants.propertyBagClassCode] = classCode;
			web.Properties[Constants.propertyBagActiveYear] = activeYear;
			web.Properties.Update();
			return web;
		}

		/// <summary>
		/// Adds DOMAIN\user to the web's associated visitors, members or owners group.
		/// </summary>
		public static void AddUser(SPWeb web, AssociatedGroupTypeEnum groupType, string domainName, string userName, string email, string name, string notes)
		{
			SPGroup group;
			if (groupType == AssociatedGroupTypeEnum.Visitors)
				group = web.AssociatedVisitorGroup;
			else if (groupType == AssociatedGroupTypeEnum.Members)
				group = web.AssociatedMemberGroup;
			else
				group = web.AssociatedOwnerGroup;
			group.AddUser(domainName + "\\" + userName, email, name, notes);
		}
	}
}
