/*
 * Checks two configuration paths. The first builds settings from an XML section in which one
 * environment's element is laid over the unnamed default. The second stores a named property
 * through AmbientSettings and reads it back through a fresh Read.
 */
using System.Xml;
using VallaNo.Configuration;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class ConfigurationTests
    {
        [Fact]
        public void EnvironmentElementOverlaysTheDefault()
        {
            var doc = new XmlDocument();
            doc.LoadXml(@"<Settings type='VallaNo.Configuration.Settings, VallaNo' currentEnvironment='test'>
                <Settings><Application Name='Sizer'/><Database ConnectionString='Server=a' CommandTimeout='30'/></Settings>
                <Settings environment='test'><Database ConnectionString='Server=b'/></Settings>
                <Settings environment='prod'><Application Name='Other'/></Settings>
              </Settings>");

            // currentEnvironment is 'test', so the prod element's name 'Other' must not win: Name
            // stays 'Sizer' from the default, while the connection string comes from the test
            // element.
            var settings = (Settings)new EnvironmentConfigurationSectionHandler().Create(null, null, doc.DocumentElement);
            Assert.Equal("Sizer", settings.Application.Name);
            Assert.Equal("Server=b", settings.Database.GetConnectionString());
            // The test element gives no CommandTimeout, so the default's 30 must survive the
            // overlay.
            Assert.Equal(30, settings.Database.CommandTimeout);
        }

        [Fact]
        public void NamedPropertySurvivesARestart()
        {
            // A new GUID on each run keeps a value stored by an earlier run from passing the
            // check.
            var value = System.Guid.NewGuid().ToString();
            new AmbientSettings().SetProperty("ConfigurationTests.Restart", value);
            Assert.Equal(value, AmbientSettings.Read().GetProperty("ConfigurationTests.Restart")?.Value as string);
        }
    }
}
