using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.VideoSurveillance.Common.Definitions;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector.Tests
{
    public class PrivacyProtectorModuleTests
    {
        private readonly PrivacyProtectorModule m_module = new PrivacyProtectorModule(CultureInfo.InvariantCulture);

        [Theory]
        [InlineData("1.1", "too high")]
        [InlineData("2.0", "too high")]
        [InlineData("0.9", "too low")]
        public async Task BuildCoreAsync_RefusesOtherConfigurationVersions(string version, string reason)
        {
            var task = m_module.BuildCoreAsync(new MediaProcessorConfiguration(Version.Parse(version), new PrivacyProtectionSettings().Serialize()));

            Assert.True(task.IsFaulted);
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => task);
            Assert.Contains(reason, error.Message);
        }

        [Fact]
        public async Task BuildCoreAsync_StopsAtTheKiwiLicenceCheck()
        {
            var configuration = new MediaProcessorConfiguration(PrivacyProtectionSettings.CurrentConfigurationVersion, new PrivacyProtectionSettings().Serialize());

            var task = m_module.BuildCoreAsync(configuration);

            Assert.True(task.IsFaulted);
            var error = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => task);
            Assert.Contains("licence", error.Message);
        }
    }
}
