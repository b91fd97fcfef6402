/*
 * Runs part 003's stsadm.exe against the sample farm itself, with no copy made, since these runs
 * only read the farm, and compares the output.
 */
using Xunit;

namespace Tests
{
    public class StsadmTests
    {
        static readonly string Stsadm003 = Parts.Output("003_SolleRexSharePointAWCustomStsCom") + "/stsadm.exe";

        [Fact]
        public void FixWebListsTheDirectSubWebsOfTheWeb()
        {
            string output = Parts.Run(Stsadm003, Parts.SampleFarm, "-o", "AWASGFixWeb", "-url", "http://demo-server.example:48279");

            Assert.Equal("Processing web http://demo-server.example:48279\n"
                + "Processing sub web http://demo-server.example:48279/HR \n"
                + "Processing sub web http://demo-server.example:48279/IT \n\n", output);
        }

        [Fact]
        public void FixWebWithoutUrlPrintsHelpAndAnUnknownSiteAnError()
        {
            string output = Parts.Run(Stsadm003, Parts.SampleFarm, "-o", "AWASGFixWeb");
            // A run without -url first prints the same text as -help, then the missing-parameter
            // line.
            Assert.StartsWith(Parts.Run(Stsadm003, Parts.SampleFarm, "-help", "AWASGFixWeb"), output);
            Assert.EndsWith("Required parameters not supplied or invalid.\n", output);

            output = Parts.Run(Stsadm003, Parts.SampleFarm, "-o", "AWASGFixWeb", "-url", "http://nowhere.example");
            // An unknown site surfaces as an unhandled error at the very start of the output.
            Assert.StartsWith("Unhandled error occured: ", output);
        }
    }
}
