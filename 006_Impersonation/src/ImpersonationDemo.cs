/*
 * A SharePoint web part offers two buttons that report the current user and the number of webs in
 * the site collection, writing the results into one shared literal. CreateChildControls builds the
 * buttons and the literal, Render places them in a table, and each click handler fills the literal
 * during the postback. One handler works entirely under the logged-on user's context. The other
 * reopens the same site and web by ID inside RunWithElevatedPrivileges, so the user and count
 * shown there come from the elevated identity, and then reports the context user again afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;

namespace Impersonation
{
    [Guid("0bf8761b-dcfe-4339-8971-67c46ed783c5")]
    public class ImpersonationDemo : WebPart
    {
        /// <summary>
        /// The only output target for both handlers; each handler's first write replaces the text
        /// left by an earlier click, and later writes append.
        /// </summary>
        protected Literal _litError = null;
        protected Button _btnCountWithoutImperonation = null;
        protected Button _btnCount = null;

        public ImpersonationDemo()
        {
            this.ExportMode = WebPartExportMode.All;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Creates the fields if they do not exist yet, since RenderControl on a null field
            // would throw.
            this.EnsureChildControls();

            writer.Write("<table style=\"width: 100%\">");
            writer.Write("<tr><td colspan=\"2\"></td></tr>");

            writer.Write("<tr>");
            writer.Write("<td colspan=\"2\"><div align=\"left\">");
            writer.Write("No&nbsp&nbsp&nbsp&nbspImpersonation:");
            _btnCountWithoutImperonation.RenderControl(writer);
            writer.Write("</div></td>");
            writer.Write("</tr>");

            writer.Write("<tr>");
            writer.Write("<td colspan=\"2\"><div align=\"left\">");
            writer.Write("With Impersonation:");
            _btnCount.RenderControl(writer);
            writer.Write("</div></td>");
            writer.Write("</tr>");

            writer.Write("<tr>");
            writer.Write("<td colspan=\"2\"><div align=\"left\">");
            writer.Write("<HR align=left width=\"20%\" noShade SIZE=5><br/>");
            _litError.RenderControl(writer);
            writer.Write("</div></td>");
            writer.Write("</tr>");
            writer.Write("</table>");

        }

        protected override void CreateChildControls()
        {

            _litError = new Literal();
            _litError.Text = string.Empty;

            _btnCount = new Button();
            _btnCount.Text = "Count";
            _btnCount.Click += new EventHandler(btnCount_Click);

            _btnCountWithoutImperonation = new Button();
            _btnCountWithoutImperonation.Text = "Count";
            _btnCountWithoutImperonation.Click += new EventHandler(btnCountWithoutImperonation_Click);

            // Clearing first keeps a repeated call from adding the controls twice.
            this.Controls.Clear();

            // The buttons must sit in the Controls collection so their Click events are raised on
            // postback.
            this.Controls.Add(_litError);
            this.Controls.Add(_btnCount);
            this.Controls.Add(_btnCountWithoutImperonation);
        }

        private void btnCountWithoutImperonation_Click(object sender, EventArgs e)
        {
            SPSite currentSite = SPContext.Current.Site;

            // The result comes from SPContext objects, which carry the logged-on user's identity,
            // so no elevation applies here.
            _litError.Text = string.Format("Current User:{0}</br>",
                SPContext.Current.Web.CurrentUser);
            _litError.Text += string.Format("Number of webs in this site collection:{0}</br>",
                currentSite.AllWebs.Count.ToString());
        }


        private void btnCount_Click(object sender, EventArgs e)
        {
            SPSite currentSite;
            SPWeb currentWeb;

            currentSite = SPContext.Current.Site;
            currentWeb = SPContext.Current.Web;

            // Only the IDs cross into the delegate, because SPContext objects keep the caller's
            // identity while a new SPSite opened inside the delegate gets the elevated one.
            Guid webGuid = currentWeb.ID;
            Guid siteGuid = currentSite.ID;

            _litError.Text = string.Format("User Before Impersonation:{0}</br></br>", SPContext.Current.Web.CurrentUser);

            // Impersonation begins when the code reaches the SPSecurity.RunWithElevatedPrivileges method
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
            // The using block disposes the elevated site; the web opened from it is disposed
            // explicitly below.
            using (SPSite site = new SPSite(siteGuid))
            {
                SPWeb web = site.OpenWeb(webGuid);
                // CurrentUser here reports the elevated identity, not the logged-on user.
                _litError.Text += string.Format("Impersonated user:<b>{0}</b></br></br>", web.CurrentUser);
                _litError.Text += string.Format("Number of webs in this site collection:{0}</br></br>",
                    site.AllWebs.Count.ToString());
                web.Dispose();
            }
            }); // Impersonation is finished once the delegate has been left

            // Back to being the logged on user
            _litError.Text += string.Format("User After Impersonation:{0}</br></br>", SPContext.Current.Web.CurrentUser);


        }
    }
}
