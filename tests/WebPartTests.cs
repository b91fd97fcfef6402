/*
 * Builds web parts in this process under a fake request to the sample site, made by a fixed user.
 * Each part is rendered so its child controls exist, then its buttons' protected OnClick handlers
 * are invoked by reflection. The test then reads the result the part shows, or the request's
 * SPContext state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DisposingSharedRes;
using Impersonation;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    /// <summary>Each part is rendered and its buttons clicked during a request for the sample site http://localhost:8080.</summary>
    public class WebPartTests
    {
        public WebPartTests()
        {
            Environment.SetEnvironmentVariable("SP_FARM", Parts.SampleFarm);
            // HttpContext.Current is replaced for each test, so each test gets its own request and
            // thus its own SPContext.
            HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", "http://localhost:8080/default.aspx", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("AW\\alice"), new string[0]);
        }

        static Control Show(Control part)
        {
            // Rendering to a discarded writer makes the part build its child controls, which the
            // tests then look up.
            part.RenderControl(new HtmlTextWriter(new StringWriter()));
            return part;
        }

        static void Click(Button button)
        {
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ImpersonationDemoCountsWebsAsTheUserAndAsTheSystemAccount()
        {
            Control part = Show(new ImpersonationDemo());
            Button[] buttons = part.Controls.OfType<Button>().ToArray();
            Literal result = part.Controls.OfType<Literal>().Single();

            // Buttons are taken in the order the part added them: the second counts webs as the
            // signed-in user.
            Click(buttons[1]);
            Assert.Equal("Current User:AW\\alice</br>Number of webs in this site collection:4</br>", result.Text);

            // The first counts them as the system account and shows the user before and after.
            Click(buttons[0]);
            Assert.Equal("User Before Impersonation:AW\\alice</br></br>Impersonated user:<b>SHAREPOINT\\system</b></br></br>"
                + "Number of webs in this site collection:4</br></br>User After Impersonation:AW\\alice</br></br>", result.Text);
        }

        [Fact]
        public void KillDisposesTheSharedWebOfTheRequest()
        {
            Control part = Show(new SRDisposal());

            Click(part.Controls.OfType<Button>().Single());

            // After the click, the request's shared web is disposed and throws, while its site
            // still answers.
            Assert.Throws<InvalidOperationException>(() => SPContext.Current.Web.ID);
            Assert.Equal(new Guid("c0000000-0000-0000-0000-000000000001"), SPContext.Current.Site.ID);
        }
    }
}
