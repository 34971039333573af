using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace Lantedor.VideoSurveillance.Common.Definitions
{
    /// <summary>
    /// Settings of the privacy protection of a camera's picture. A new instance holds the defaults a new camera starts from.
    /// </summary>
    public class PrivacyProtectionSettings
    {
        /// <summary>
        /// Version of the configuration that <see cref="Serialize"/> writes.
        /// </summary>
        public static readonly Version CurrentConfigurationVersion = new Version(1, 0);

        // The colour as ARGB, so that the settings are read and written without WPF.
        private UInt32 m_privacyColorArgb = 0xFF808080;

        /// <summary>
        /// Gets or sets how the people are hidden.
        /// </summary>
        public PrivacyMethod PrivacyMethod { get; set; } = PrivacyMethod.Blur;

        /// <summary>
        /// Gets or sets how strongly the people are hidden, from 1 to 10.
        /// </summary>
        public int IntensityLevel { get; set; } = 5;

        /// <summary>
        /// Gets or sets how much a pixel may differ from the background and still be background, in percent.
        /// </summary>
        public int Tolerance { get; set; } = 50;

        /// <summary>
        /// Gets or sets the color that covers the people.
        /// </summary>
        public Color PrivacyColor
        {
            get => Color.FromArgb((byte)(m_privacyColorArgb >> 24), (byte)(m_privacyColorArgb >> 16), (byte)(m_privacyColorArgb >> 8), (byte)m_privacyColorArgb);
            set => m_privacyColorArgb = ((UInt32)value.A << 24) | ((UInt32)value.R << 16) | ((UInt32)value.G << 8) | value.B;
        }

        /// <summary>
        /// Gets or sets how strongly the hidden people are highlighted, from 1 to 10.
        /// </summary>
        public int HighlightIntensity { get; set; } = 5;

        /// <summary>
        /// Gets or sets the kind of scene.
        /// </summary>
        public ScenePreset ScenePreset { get; set; } = ScenePreset.Indoor;

        /// <summary>
        /// Gets or sets how many illumination states an indoor scene has.
        /// </summary>
        public int NumberIlluminationStates { get; set; } = 3;

        /// <summary>
        /// Gets or sets how much the illumination of an indoor scene may change within one state, in percent.
        /// </summary>
        public int IlluminationChangeTolerance { get; set; } = 50;

        /// <summary>
        /// Gets or sets the contrast below which an outdoor scene is left alone.
        /// </summary>
        public int ContrastThreshold { get; set; } = 20;

        /// <summary>
        /// Gets or sets how long the background is learnt before anything is hidden, in seconds.
        /// </summary>
        public int InitialLearningPeriod { get; set; } = 30;

        /// <summary>
        /// Gets or sets over how long the background goes on being learnt, in seconds.
        /// </summary>
        public int ContinuousLearningPeriod { get; set; } = 300;

        /// <summary>
        /// Gets or sets a value indicating whether the grid is fixed or random.
        /// </summary>
        public bool FixedGrid { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the preview learns fast.
        /// </summary>
        public bool IsFastPreviewEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the boundaries of the exclusion zones are shown.
        /// </summary>
        public bool ShowExclusionZoneBoundaries { get; set; }

        /// <summary>
        /// Gets or sets how finely the picture is analysed.
        /// </summary>
        public AnalysisQuality AnalysisQuality { get; set; } = AnalysisQuality.Medium;

        /// <summary>
        /// Gets or sets the precision of the detection, from 1 to 10.
        /// </summary>
        public int Precision { get; set; } = 5;

        private String PrivacyColorText => "#" + m_privacyColorArgb.ToString("X8", CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes the settings as text, one <c>Name=Value</c> pair a setting, separated by semicolons.
        /// </summary>
        public String Serialize()
        {
            return String.Join(";",
                Pair(nameof(PrivacyMethod), PrivacyMethod),
                Pair(nameof(IntensityLevel), IntensityLevel),
                Pair(nameof(Tolerance), Tolerance),
                Pair(nameof(PrivacyColor), PrivacyColorText),
                Pair(nameof(HighlightIntensity), HighlightIntensity),
                Pair(nameof(ScenePreset), ScenePreset),
                Pair(nameof(NumberIlluminationStates), NumberIlluminationStates),
                Pair(nameof(IlluminationChangeTolerance), IlluminationChangeTolerance),
                Pair(nameof(ContrastThreshold), ContrastThreshold),
                Pair(nameof(InitialLearningPeriod), InitialLearningPeriod),
                Pair(nameof(ContinuousLearningPeriod), ContinuousLearningPeriod),
                Pair(nameof(FixedGrid), FixedGrid),
                Pair(nameof(IsFastPreviewEnabled), IsFastPreviewEnabled),
                Pair(nameof(ShowExclusionZoneBoundaries), ShowExclusionZoneBoundaries),
                Pair(nameof(AnalysisQuality), AnalysisQuality),
                Pair(nameof(Precision), Precision));
        }

        /// <summary>
        /// Reads settings that <see cref="Serialize"/> wrote; a setting that the text leaves out keeps its default.
        /// Throws when a pair is not a known setting or its value can't be read.
        /// </summary>
        public static PrivacyProtectionSettings Deserialize(String serialized)
        {
            var settings = new PrivacyProtectionSettings();
            foreach (var pair in serialized.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = pair.Substring(separator + 1);
                switch (name)
                {
                    case nameof(PrivacyMethod):
                        settings.PrivacyMethod = ParseEnum<PrivacyMethod>(value);
                        break;
                    case nameof(IntensityLevel):
                        settings.IntensityLevel = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(Tolerance):
                        settings.Tolerance = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(PrivacyColor):
                        settings.m_privacyColorArgb = UInt32.Parse(value.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        break;
                    case nameof(HighlightIntensity):
                        settings.HighlightIntensity = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(ScenePreset):
                        settings.ScenePreset = ParseEnum<ScenePreset>(value);
                        break;
                    case nameof(NumberIlluminationStates):
                        settings.NumberIlluminationStates = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(IlluminationChangeTolerance):
                        settings.IlluminationChangeTolerance = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(ContrastThreshold):
                        settings.ContrastThreshold = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(InitialLearningPeriod):
                        settings.InitialLearningPeriod = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(ContinuousLearningPeriod):
                        settings.ContinuousLearningPeriod = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case nameof(FixedGrid):
                        settings.FixedGrid = Boolean.Parse(value);
                        break;
                    case nameof(IsFastPreviewEnabled):
                        settings.IsFastPreviewEnabled = Boolean.Parse(value);
                        break;
                    case nameof(ShowExclusionZoneBoundaries):
                        settings.ShowExclusionZoneBoundaries = Boolean.Parse(value);
                        break;
                    case nameof(AnalysisQuality):
                        settings.AnalysisQuality = ParseEnum<AnalysisQuality>(value);
                        break;
                    case nameof(Precision):
                        settings.Precision = Int32.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new FormatException($"Unknown privacy protection setting: {pair}");
                }
            }

            return settings;
        }

        /// <summary>
        /// Gives every setting as the Kiwi library takes it: its Kiwi name and a String, Double or Int32 value,
        /// those of <see cref="ExtractResolutionRelatedKiwiConfig"/> included.
        /// </summary>
        /// <param name="width">Width of the frames.</param>
        /// <param name="height">Height of the frames.</param>
        public IList<KeyValuePair<String, Object>> ExtractKiwiConfig(int width, int height)
        {
            var config = new List<KeyValuePair<String, Object>>
            {
                Kiwi("privacy.method", PrivacyMethod.ToString()),
                Kiwi("privacy.intensity", IntensityLevel),
                Kiwi("privacy.tolerance", Tolerance / 100.0),
                Kiwi("privacy.color", PrivacyColorText),
                Kiwi("highlight.intensity", HighlightIntensity),
                Kiwi("scene.preset", ScenePreset.ToString()),
                Kiwi("scene.illuminationStates", NumberIlluminationStates),
                Kiwi("scene.illuminationChangeTolerance", IlluminationChangeTolerance / 100.0),
                Kiwi("scene.contrastThreshold", ContrastThreshold),
                Kiwi("learning.initialPeriod", InitialLearningPeriod),
                Kiwi("learning.continuousPeriod", ContinuousLearningPeriod),
                Kiwi("grid.fixed", FixedGrid ? 1 : 0),
                Kiwi("preview.fast", IsFastPreviewEnabled ? 1 : 0),
                Kiwi("display.exclusionZoneBoundaries", ShowExclusionZoneBoundaries ? 1 : 0),
                Kiwi("analysis.quality", AnalysisQuality.ToString()),
                Kiwi("analysis.precision", Precision),
            };
            config.AddRange(ExtractResolutionRelatedKiwiConfig(width, height));
            return config;
        }

        /// <summary>
        /// Gives the Kiwi settings that depend on the frame size: the size of the analysed picture, which
        /// <see cref="AnalysisQuality"/> scales down from the frame's.
        /// </summary>
        /// <param name="width">Width of the frames.</param>
        /// <param name="height">Height of the frames.</param>
        public IList<KeyValuePair<String, Object>> ExtractResolutionRelatedKiwiConfig(int width, int height)
        {
            var scale = 1 << (AnalysisQuality.High - AnalysisQuality);
            return new List<KeyValuePair<String, Object>>
            {
                Kiwi("analysis.width", width / scale),
                Kiwi("analysis.height", height / scale),
            };
        }

        private static String Pair(String name, Object value)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}={1}", name, value);
        }

        private static T ParseEnum<T>(String value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        private static KeyValuePair<String, Object> Kiwi(String name, Object value)
        {
            return new KeyValuePair<String, Object>(name, value);
        }
    }
}
