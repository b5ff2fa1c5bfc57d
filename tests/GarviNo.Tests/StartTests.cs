/*
 * Checks that Module1's Initialize takes the keys and endpoint from Authentication.json, and sets
 * none of them when the file is gone. Tests here run one at a time because they share the module,
 * Globals and that file.
 */
using System.IO;
using ArcGIS.Desktop.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarviNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void ModuleTakesKeysAndEndpointFromAuthenticationJsonAndKeepsEmptyKeysWithoutIt()
        {
            File.WriteAllText(AddIn.AuthenticationFile, "{'Api_key':'key','App_id':'app','customize_endpoint':'http://127.0.0.1:1'}");
            Assert.Same(FrameworkApplication.FindModule("GarviNo_Module"), Module1.Current);
            AddIn.Restart();
            Assert.Equal("key", Globals.Api_key);
            Assert.Equal("app", Globals.App_id);
            Assert.Equal("http://127.0.0.1:1", Globals.customize_endpoint);

            File.Delete(AddIn.AuthenticationFile);
            // Cleared first, so the last assertion shows that Initialize sets nothing without the
            // file.
            Globals.Api_key = Globals.App_id = "";
            AddIn.Restart();
            Assert.Equal("", Globals.Api_key + Globals.App_id);
        }
    }
}
