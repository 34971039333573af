using System;
using System.Linq;
using Lantedor.VideoSurveillance.Common.Definitions;

namespace Lantedor.Media.Processor.PrivacyProtector.Tests
{
    public class PrivacyProtectionSettingsTests
    {
        [Fact]
        public void SerializeAndDeserialize_RoundTripEverySetting()
        {
            var settings = PrivacyProtectionSettings.Deserialize("PrivacyColor=#80102030");
            settings.PrivacyMethod = PrivacyMethod.Colorize;
            settings.IntensityLevel = 9;
            settings.Tolerance = 12;
            settings.HighlightIntensity = 2;
            settings.ScenePreset = ScenePreset.Outdoor;
            settings.NumberIlluminationStates = 7;
            settings.IlluminationChangeTolerance = 33;
            settings.ContrastThreshold = 44;
            settings.InitialLearningPeriod = 1;
            settings.ContinuousLearningPeriod = 55;
            settings.FixedGrid = false;
            settings.IsFastPreviewEnabled = true;
            settings.ShowExclusionZoneBoundaries = true;
            settings.AnalysisQuality = AnalysisQuality.High;
            settings.Precision = 8;

            var copy = PrivacyProtectionSettings.Deserialize(settings.Serialize());

            Assert.Equal(PrivacyMethod.Colorize, copy.PrivacyMethod);
            Assert.Equal(9, copy.IntensityLevel);
            Assert.Equal(12, copy.Tolerance);
            Assert.Equal(2, copy.HighlightIntensity);
            Assert.Equal(ScenePreset.Outdoor, copy.ScenePreset);
            Assert.Equal(7, copy.NumberIlluminationStates);
            Assert.Equal(33, copy.IlluminationChangeTolerance);
            Assert.Equal(44, copy.ContrastThreshold);
            Assert.Equal(1, copy.InitialLearningPeriod);
            Assert.Equal(55, copy.ContinuousLearningPeriod);
            Assert.False(copy.FixedGrid);
            Assert.True(copy.IsFastPreviewEnabled);
            Assert.True(copy.ShowExclusionZoneBoundaries);
            Assert.Equal(AnalysisQuality.High, copy.AnalysisQuality);
            Assert.Equal(8, copy.Precision);
            Assert.Contains("PrivacyColor=#80102030", copy.Serialize());
        }

        [Fact]
        public void Deserialize_RefusesAnUnknownSetting()
        {
            Assert.Throws<FormatException>(() => PrivacyProtectionSettings.Deserialize("Brightness=3"));
        }

        [Fact]
        public void ExtractKiwiConfig_GivesOnlyKiwiTypesAndTheResolutionRelatedSettings()
        {
            var settings = new PrivacyProtectionSettings { AnalysisQuality = AnalysisQuality.Medium };

            var config = settings.ExtractKiwiConfig(1280, 720);

            Assert.All(config, setting => Assert.True(setting.Value is String || setting.Value is Double || setting.Value is Int32, setting.Key));
            Assert.Equal(config.Count, config.Select(setting => setting.Key).Distinct().Count());
            Assert.Equal(settings.ExtractResolutionRelatedKiwiConfig(1280, 720), config.Intersect(settings.ExtractResolutionRelatedKiwiConfig(1280, 720)));
        }

        [Theory]
        [InlineData(AnalysisQuality.High, 1280, 720)]
        [InlineData(AnalysisQuality.Medium, 640, 360)]
        [InlineData(AnalysisQuality.Low, 320, 180)]
        public void ExtractResolutionRelatedKiwiConfig_FollowsTheFrameSize(AnalysisQuality quality, int analysisWidth, int analysisHeight)
        {
            var settings = new PrivacyProtectionSettings { AnalysisQuality = quality };

            var config = settings.ExtractResolutionRelatedKiwiConfig(1280, 720).ToDictionary(setting => setting.Key, setting => setting.Value);

            Assert.Equal(analysisWidth, config["analysis.width"]);
            Assert.Equal(analysisHeight, config["analysis.height"]);
        }
    }
}
