using System.Configuration;
using System.Web.Configuration;
using Microsoft.SharePoint.Administration;

namespace Pelvavan.SharePoint.AcademicPortal.Common
{
	/// <summary>
	/// The settings of a web application's web.config, opened the way AWASGAdvisor opens it.
	/// </summary>
	public class AccessWebConfig
	{
		private Configuration _config;

		public AccessWebConfig(SPWebApplication webApp, string path)
		{
			_config = WebConfigurationManager.OpenWebConfiguration(path, webApp.Name);
		}

		private string Setting(string key)
		{
			return _config.AppSettings.Settings[key].Value;
		}

		public string ConnectionString
		{
			get { return _config.ConnectionStrings.ConnectionStrings[Constants.SOLRATOPortalConnStrName].ConnectionString; }
		}

		public string DomainName
		{
			get { return Setting(Constants.AWASC_DomainName); }
		}

		public int TasksFetchSize
		{
			get { return int.Parse(Setting(Constants.AWASC_TasksFetchSize)); }
		}

		/// <summary>
		/// The template's name in the site collection: the key's value plus ".stp", as AWASGAdvisor
		/// checks it.
		/// </summary>
		public string SchoolTemplateName
		{
			get { return Setting(Constants.AWASC_SchoolTemplateName) + ".stp"; }
		}

		public string ClassTemplateName
		{
			get { return Setting(Constants.AWASC_ClassTemplateName) + ".stp"; }
		}
	}
}
