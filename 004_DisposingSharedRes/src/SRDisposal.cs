/*
 * Shows a web part with a button labelled Kill above an initially empty text literal, both inside
 * a simple table. CreateChildControls builds the two controls and attaches the click handler, and
 * Render makes sure they exist before writing them out. When the button is clicked, the handler
 * reads the current web's ID and its site collection's ID from the request context.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace DisposingSharedRes
{
    /// <summary>
    /// The fixed GUID attribute gives the class a stable identity.
    /// </summary>
    [Guid("0bf8761b-dcfe-4339-8971-67c46ed783c5")]
    public class SRDisposal : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Null until CreateChildControls runs, where it gets empty text.
        /// </summary>
        protected Literal _litError = null;
        protected Button _btnKillSharedRes = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public SRDisposal()
        {
            // Export includes all of the part's properties, sensitive ones too.
            this.ExportMode = WebPartExportMode.All;
        }

        #region Rendering

        /// <summary>
        /// Renders the WebPart
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Creates both controls if needed, so neither RenderControl call below hits a null
            // field.
            this.EnsureChildControls();

            // An empty first row, then one row for the button and one for the literal, each
            // spanning two columns.
            writer.Write("<table style=\"width: 100%\">");
            writer.Write("<tr><td colspan=\"2\"></td></tr>");
            writer.Write("<tr>");
            writer.Write("<td colspan=\"2\"><div align=\"left\">");
            this._btnKillSharedRes.RenderControl(writer);
            writer.Write("</div></td>");
            writer.Write("</tr>");
            writer.Write("<tr>");
            writer.Write("<td colspan=\"2\"><div align=\"left\">");
            this._litError.RenderControl(writer);
            writer.Write("</div></td>");
            writer.Write("</tr>");
            writer.Write("</table>");
        }



        /// <summary>
        /// Create child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            this._litError = new Literal();
            this._litError.Text = String.Empty;

            this._btnKillSharedRes = new Button();
            this._btnKillSharedRes.Text = "Kill";
            // The handler is attached each time the controls are built, so a postback click can
            // reach it.
            this._btnKillSharedRes.Click += new EventHandler(btnKillSharedRes_Click);

            // Clearing first keeps a repeated call from adding duplicate controls.
            this.Controls.Clear();
            this.Controls.Add(this._litError);
            this.Controls.Add(this._btnKillSharedRes);
        }
        #endregion

        #region Web Event Handlers

        private void btnKillSharedRes_Click(object sender, EventArgs e)
        {
            Guid WebId;
            Guid SiteId;

            // Both IDs come from the web in the current request's context.
            using (SPWeb CurrentWeb = SPContext.Current.Web)
            {
                WebId = CurrentWeb.ID;
                SiteId = CurrentWeb.Site.ID;
            }
        }
        #endregion
    }
}
