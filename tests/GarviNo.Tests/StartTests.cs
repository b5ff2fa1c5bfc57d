using System.IO;
using ArcGIS.Desktop.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarviNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void ModuleTakesKeysAndEndpointFromAuthenticationJson()
        {
            File.WriteAllText(Path.Combine(Module1.AddinAssemblyLocation(), "Python", "Authentication.json"),
                "{'Api_key':'key','App_id':'app','customize_endpoint':'http://127.0.0.1:1'}");
            Assert.Same(FrameworkApplication.FindModule("GarviNo_Module"), Module1.Current);
            Assert.Equal("key", Globals.Api_key);
            Assert.Equal("app", Globals.App_id);
            Assert.Equal("http://127.0.0.1:1", Globals.customize_endpoint);
        }
    }
}
