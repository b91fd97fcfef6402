/*
 * Runs the first two console programs against the sample farm and compares their exact output. It
 * also builds the memory-management form in this process and clicks each button on a separate
 * thread, to check that the button's loop keeps running.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MemoryMgm;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        [Fact]
        public void JobServerReportPrintsALineForEachJobServer()
        {
            string output = Parts.Run(Parts.Output("001_API") + "/API.exe", Parts.SampleFarm);

            // The sample farm has two job servers, so the line appears twice.
            Assert.Equal(2, Regex.Matches(output, "This Server is a Job Server").Count);
        }

        [Fact]
        public void ConfigurationReportListsContentDatabasesOfEveryApplicationButTheAdministrationOne()
        {
            string output = Parts.Run(Parts.Output("002_ConfigurationOM") + "/ConfigurationOM.exe", Parts.SampleFarm);

            Assert.Equal("AW Portal:9000\n4000\nLocal Portal:2000\n", output);
        }

        [Fact]
        public void MemoryManagementButtonsKeepLoopingOverTheDemoSite()
        {
            // The form runs in this process, so the farm must be named in this process's
            // environment.
            Environment.SetEnvironmentVariable("SP_FARM", Parts.SampleFarm);
            var form = new FrmMemoryMgm();
            Assert.Equal("SP Memory Management", form.Text);
            foreach (string name in new[] { "btnGoodCode", "btnBadCode" })
            {
                var button = (Button)form.Controls[name];
                // OnClick is protected, so it is invoked by reflection, on a thread of its own
                // because the handler is expected to loop.
                var click = new Thread(() => typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty }));
                click.Start();
                // A failing open would end the loop, and with it the thread.
                Assert.False(click.Join(1500), name + " stopped looping");
                click.Abort();
                // Waits for the aborted thread to end before the next button starts.
                click.Join();
            }
        }
    }
}
