using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Common.Definitions;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    public partial class PrivacyProtectionSettingsControl
    {
        /// <summary>
        /// This shared default instance supplies the metadata defaults. ClearValue on a property
        /// therefore restores the value that a fresh PrivacyProtectionSettings carries.
        /// </summary>
        private static readonly PrivacyProtectionSettings s_defaultValues = new PrivacyProtectionSettings();

        public static readonly DependencyProperty PrivacyMethodProperty = DependencyProperty.Register(nameof(PrivacyMethod),
            typeof(PrivacyMethod),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.PrivacyMethod,
                OnConfigurationChanged));

        public static readonly DependencyProperty ScenePresetProperty = DependencyProperty.Register(nameof(ScenePreset),
            typeof(ScenePreset),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.ScenePreset,
                OnConfigurationChanged));

        public static readonly DependencyProperty IntensityLevelProperty = DependencyProperty.Register(nameof(IntensityLevel),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.IntensityLevel, OnConfigurationChanged));

        public static readonly DependencyProperty ToleranceProperty = DependencyProperty.Register(nameof(Tolerance),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.Tolerance, OnConfigurationChanged));

        public static readonly DependencyProperty PrivacyColorProperty = DependencyProperty.Register(nameof(PrivacyColor),
            typeof(Color),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.PrivacyColor, OnConfigurationChanged));

        /// <summary>
        /// HighlightIntensity is the one configuration property whose default is the literal 5
        /// rather than a value read from the default settings instance.
        /// </summary>
        public static readonly DependencyProperty HighlightIntensityProperty = DependencyProperty.Register(nameof(HighlightIntensity),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(5, OnConfigurationChanged));

        /// <summary>
        /// This property has no change callback, so toggling the advanced panel never raises
        /// ConfigurationUpdate. ResetToDefaultValues does not clear it.
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedSettingsProperty = DependencyProperty.Register(nameof(ShowAdvancedSettings),
            typeof(bool),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IndoorNumberIlluminationStatesProperty = DependencyProperty.Register(nameof(IndoorNumberIlluminationStates),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.NumberIlluminationStates, OnConfigurationChanged));

        public static readonly DependencyProperty IndoorIlluminationChangeToleranceProperty = DependencyProperty.Register(nameof(IndoorIlluminationChangeTolerance),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.IlluminationChangeTolerance,
                OnConfigurationChanged));

        public static readonly DependencyProperty OutdoorContrastThresholdProperty = DependencyProperty.Register(nameof(OutdoorContrastThreshold),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.ContrastThreshold,
                OnConfigurationChanged));

        public static readonly DependencyProperty InitialLearningPeriodProperty = DependencyProperty.Register(nameof(InitialLearningPeriod),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.InitialLearningPeriod, OnConfigurationChanged));

        public static readonly DependencyProperty ContinuousLearningPeriodProperty = DependencyProperty.Register(nameof(ContinuousLearningPeriod),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.ContinuousLearningPeriod,
                OnConfigurationChanged));

        /// <summary>
        /// The settings store only a boolean for the grid. The default can therefore only be Fixed
        /// or Random, never Perspective.
        /// </summary>
        public static readonly DependencyProperty GridModeProperty = DependencyProperty.Register(nameof(GridMode),
            typeof(GridMode),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.FixedGrid ? GridMode.Fixed : GridMode.Random, OnConfigurationChanged));

        public static readonly DependencyProperty ShowExclusionZoneBoundariesProperty = DependencyProperty.Register(
            nameof(ShowExclusionZoneBoundaries),
            typeof(bool),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.ShowExclusionZoneBoundaries, OnConfigurationChanged));

        public static readonly DependencyProperty IsFastPreviewEnabledProperty = DependencyProperty.Register(nameof(IsFastPreviewEnabled),
            typeof(bool),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.IsFastPreviewEnabled, OnConfigurationChanged));

        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register(nameof(Precision),
            typeof(int),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.Precision, OnConfigurationChanged));

        public static readonly DependencyProperty AnalysisQualityProperty = DependencyProperty.Register(nameof(AnalysisQuality),
            typeof(AnalysisQuality),
            typeof(PrivacyProtectionSettingsControl),
            new PropertyMetadata(s_defaultValues.AnalysisQuality, OnConfigurationChanged));

        /// <summary>
        /// Gets or sets the privacy method.
        /// </summary>
        /// <value>The privacy method.</value>
        public PrivacyMethod PrivacyMethod
        {
            get => (PrivacyMethod)GetValue(PrivacyMethodProperty);
            set => this.SetValue(PrivacyMethodProperty, value);
        }

        /// <summary>
        /// Gets or sets which scene preset to use.
        /// </summary>
        /// <value>The scene preset.</value>
        public ScenePreset ScenePreset
        {
            get => (ScenePreset)GetValue(ScenePresetProperty);
            set => this.SetValue(ScenePresetProperty, value);
        }

        /// <summary>
        /// Gets or sets the precision.
        /// </summary>
        /// <value>The precision.</value>
        public int Precision
        {
            get => (int)GetValue(PrecisionProperty);
            set => this.SetValue(PrecisionProperty, value);
        }

        /// <summary>
        /// Gets or sets which analysis quality to use.
        /// </summary>
        /// <value>The analysis quality.</value>
        public AnalysisQuality AnalysisQuality
        {
            get => (AnalysisQuality)GetValue(AnalysisQualityProperty);
            set => this.SetValue(AnalysisQualityProperty, value);
        }

        /// <summary>
        /// Gets or sets the intensity level.
        /// </summary>
        /// <value>The intensity level.</value>
        public int IntensityLevel
        {
            get => (int)GetValue(IntensityLevelProperty);
            set => this.SetValue(IntensityLevelProperty, value);
        }

        /// <summary>
        /// Gets or sets the tolerance level.
        /// </summary>
        /// <value>The tolerance.</value>
        public int Tolerance
        {
            get => (int)GetValue(ToleranceProperty);
            set => this.SetValue(ToleranceProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the privacy.
        /// </summary>
        /// <value>The color of the privacy.</value>
        public Color PrivacyColor
        {
            get => (Color)GetValue(PrivacyColorProperty);
            set => this.SetValue(PrivacyColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the highlight intensity.
        /// </summary>
        /// <value>The highlight intensity.</value>
        public int HighlightIntensity
        {
            get => (int)GetValue(HighlightIntensityProperty);
            set => this.SetValue(HighlightIntensityProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PrivacyProtectionSettingsControl"/>
        /// should show the advanced settings.
        /// </summary>
        /// <value><c>true</c> if show advanced settings; otherwise, <c>false</c>.</value>
        public bool ShowAdvancedSettings
        {
            get => (bool)GetValue(ShowAdvancedSettingsProperty);
            set => this.SetValue(ShowAdvancedSettingsProperty, value);
        }

        /// <summary>
        /// Gets or sets the number illumination states for indoor scenes.
        /// </summary>
        /// <value>The number illumination states.</value>
        public int IndoorNumberIlluminationStates
        {
            get => (int)GetValue(IndoorNumberIlluminationStatesProperty);
            set => this.SetValue(IndoorNumberIlluminationStatesProperty, value);
        }

        /// <summary>
        /// Gets or sets the illumination change tolerance for the indoor scenes.
        /// </summary>
        /// <value>The illumination change tolerance.</value>
        public int IndoorIlluminationChangeTolerance
        {
            get => (int)GetValue(IndoorIlluminationChangeToleranceProperty);
            set => this.SetValue(IndoorIlluminationChangeToleranceProperty, value);
        }

        /// <summary>
        /// Gets or sets the outdoor contrast threshold.
        /// </summary>
        /// <value>The contrast threshold.</value>
        public int OutdoorContrastThreshold
        {
            get => (int)GetValue(OutdoorContrastThresholdProperty);
            set => this.SetValue(OutdoorContrastThresholdProperty, value);
        }

        /// <summary>
        /// Gets or sets the initial learning period.
        /// </summary>
        /// <value>The initial learning period.</value>
        public int InitialLearningPeriod
        {
            get => (int)GetValue(InitialLearningPeriodProperty);
            set => this.SetValue(InitialLearningPeriodProperty, value);
        }

        /// <summary>
        /// Gets or sets the continuous learning period.
        /// </summary>
        /// <value>The continuous learning period.</value>
        public int ContinuousLearningPeriod
        {
            get => (int)GetValue(ContinuousLearningPeriodProperty);
            set => this.SetValue(ContinuousLearningPeriodProperty, value);
        }

        /// <summary>
        /// Gets or sets the type of grid to be used.
        /// </summary>
        /// <value>The type of the grid.</value>
        public GridMode GridMode
        {
            get => (GridMode)GetValue(GridModeProperty);
            set => this.SetValue(GridModeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grid should be fixed or random.
        /// </summary>
        /// <value>The fixed grid mode.</value>
        public bool IsFixedGrid
        {
            // Perspective reads as false here. Writing false always selects Random, so a
            // Perspective grid that round-trips through FixedGrid comes back as Random.
            get => GridMode == GridMode.Fixed;
            set => GridMode = value ? GridMode.Fixed : GridMode.Random;
        }

        /// <summary>
        /// Gets or sets a value indicating whether we should show the exclusion zone boundaries.
        /// </summary>
        public bool ShowExclusionZoneBoundaries
        {
            get => (bool)GetValue(ShowExclusionZoneBoundariesProperty);
            set => this.SetValue(ShowExclusionZoneBoundariesProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether we should show a fast preview.
        /// </summary>
        public bool IsFastPreviewEnabled
        {
            get => (bool)GetValue(IsFastPreviewEnabledProperty);
            set => this.SetValue(IsFastPreviewEnabledProperty, value);
        }

        /// <summary>
        /// Gets the list of possible <see cref="PrivacyMethod"/>. The order is important here.
        /// because we want the dropdown list to show them in the ascending order
        /// </summary>
        /// <value>The methods.</value>
        public List<PrivacyMethod> Methods { get; } = Enum.GetValues(typeof(PrivacyMethod)).Cast<PrivacyMethod>().ToList();

        /// <summary>
        /// Gets the list of possible <see cref="ScenePreset"/>
        /// </summary>
        /// <value>The presets.</value>
        public List<ScenePreset> Presets { get; } = Enum.GetValues(typeof(ScenePreset)).Cast<ScenePreset>().ToList();

        /// <summary>
        /// Gets the list of possible <see cref="GridMode"/>.
        /// </summary>
        public List<GridMode> GridModes { get; } = Enum.GetValues(typeof(GridMode)).Cast<GridMode>().ToList();

        /// <summary>
        /// Enum.GetValues returns the values sorted by their numeric value, so the list runs Low,
        /// Medium, High.
        /// </summary>
        public List<AnalysisQuality> AnalysisQualities { get; } = Enum.GetValues(typeof(AnalysisQuality)).Cast<AnalysisQuality>().ToList();

        /// <summary>
        /// Occurs when the privacy protector wants to update.
        /// </summary>
        public event EventHandler ConfigurationUpdate;

        /// <summary>
        /// While this is true, property changes raise no ConfigurationUpdate. The batch methods do
        /// not raise one when they finish, so their callers must act on the new values themselves.
        /// </summary>
        private bool m_isUpdatingWholeConfiguration;

        public System.Collections.ObjectModel.ObservableCollection<Resolution> PossibleResolutions { get; } = new System.Collections.ObjectModel.ObservableCollection<Resolution>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyProtectionSettingsControl"/> class.
        /// </summary>
        /// <param name="previewControl">The preview control.</param>
        public PrivacyProtectionSettingsControl(FrameworkElement previewControl)
        {
            this.InitializeComponent();
            // The presenter field is created by InitializeComponent, so this assignment must come
            // after that call.
            this.m_previewControlPresenter.Content = previewControl;
        }

        private void OnToggleAdvancedSettings(object sender, RoutedEventArgs e)
        {
            ShowAdvancedSettings = !ShowAdvancedSettings;
        }

        public void ResetToDefaultValues()
        {
            // ClearValue fires the change callback only when the effective value actually changes.
            // The flag mutes those callbacks for the whole reset.
            m_isUpdatingWholeConfiguration = true;
            try
            {
                ClearValue(PrivacyMethodProperty);
                ClearValue(ScenePresetProperty);
                ClearValue(IntensityLevelProperty);
                ClearValue(ToleranceProperty);
                ClearValue(PrivacyColorProperty);
                ClearValue(HighlightIntensityProperty);
                ClearValue(IndoorNumberIlluminationStatesProperty);
                ClearValue(IndoorIlluminationChangeToleranceProperty);
                ClearValue(OutdoorContrastThresholdProperty);
                ClearValue(InitialLearningPeriodProperty);
                ClearValue(ContinuousLearningPeriodProperty);
                ClearValue(GridModeProperty);
                ClearValue(ShowExclusionZoneBoundariesProperty);
                ClearValue(IsFastPreviewEnabledProperty);
                ClearValue(PrecisionProperty);
                ClearValue(AnalysisQualityProperty);
            }
            finally
            {
                // This is reset in finally so that a throwing setter cannot leave the control
                // permanently muted.
                m_isUpdatingWholeConfiguration = false;
            }
        }

        /// <summary>
        /// Every configuration property registers this one callback. The cast holds because the
        /// properties are registered with this control as their owner.
        /// </summary>
        private static void OnConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PrivacyProtectionSettingsControl)d).OnConfigurationChanged();
        }

        private void OnConfigurationChanged()
        {
            if (m_isUpdatingWholeConfiguration)
            {
                // We don't need a bunch of onConfigurationUpdate in this case.
                return;
            }

            // No handler may be attached, so the event is raised through a null check.
            this.ConfigurationUpdate?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateControlsFromSettings(PrivacyProtectionSettings ppSettings)
        {
            // This has the same muting as ResetToDefaultValues. Here each assignment raises no
            // event, even when the value changes.
            m_isUpdatingWholeConfiguration = true;
            try
            {
                this.PrivacyMethod = ppSettings.PrivacyMethod;
                this.IntensityLevel = ppSettings.IntensityLevel;
                this.Tolerance = ppSettings.Tolerance;
                this.PrivacyColor = ppSettings.PrivacyColor;
                this.HighlightIntensity = ppSettings.HighlightIntensity;

                this.ScenePreset = ppSettings.ScenePreset;
                this.IndoorNumberIlluminationStates = ppSettings.NumberIlluminationStates;
                this.IndoorIlluminationChangeTolerance = ppSettings.IlluminationChangeTolerance;
                this.OutdoorContrastThreshold = ppSettings.ContrastThreshold;
                this.InitialLearningPeriod = ppSettings.InitialLearningPeriod;
                this.ContinuousLearningPeriod = ppSettings.ContinuousLearningPeriod;
                // The boolean maps back to Fixed or Random only, as described for IsFixedGrid.
                this.IsFixedGrid = ppSettings.FixedGrid;

                this.ShowExclusionZoneBoundaries = ppSettings.ShowExclusionZoneBoundaries;
                this.IsFastPreviewEnabled = ppSettings.IsFastPreviewEnabled;
                this.Precision = ppSettings.Precision;
                this.AnalysisQuality = ppSettings.AnalysisQuality;
            }
            finally
            {
                m_isUpdatingWholeConfiguration = false;
            }
        }

        /// <summary>
        /// forPreview selects between the settings used to run the preview and the settings to be
        /// kept.
        /// </summary>
        public PrivacyProtectionSettings CreateSettingsFromControls(bool forPreview)
        {
            // With forPreview set and fast preview enabled, the initial learning period becomes 1
            // so the preview shows a result almost at once. IsFastPreviewEnabled itself is still
            // copied. Without forPreview, the user's period is kept unchanged.
            return new PrivacyProtectionSettings
            {
                PrivacyMethod = PrivacyMethod,
                IntensityLevel = IntensityLevel,
                Tolerance = Tolerance,
                PrivacyColor = PrivacyColor,
                ScenePreset = ScenePreset,
                HighlightIntensity = HighlightIntensity,
                NumberIlluminationStates = IndoorNumberIlluminationStates,
                IlluminationChangeTolerance = IndoorIlluminationChangeTolerance,
                ContrastThreshold = OutdoorContrastThreshold,
                InitialLearningPeriod = forPreview && IsFastPreviewEnabled ? 1 : InitialLearningPeriod,
                ContinuousLearningPeriod = ContinuousLearningPeriod,
                FixedGrid = IsFixedGrid,
                IsFastPreviewEnabled = IsFastPreviewEnabled,
                ShowExclusionZoneBoundaries = ShowExclusionZoneBoundaries,
                AnalysisQuality = AnalysisQuality,
                Precision = this.Precision,
            };
        }
    }
}
