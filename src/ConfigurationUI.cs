/*
 * Connects the host's configuration interface to a single PrivacyProtectionSettingsControl, which
 * is created on first request. Incoming configurations are deserialized into the control's fields,
 * read back as settings and serialized again under the current configuration version. Edits in the
 * control raise ConfigurationUpdate carrying two serializations of the same controls.
 * CreateConfigurationControl must run before UpdateConfiguration or ResetConfiguration, because
 * both use the control field without a null check.
 */
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    internal class ConfigurationUI : IMediaProcessorConfigurationUI
    {
        #region Implementation of IMediaProcessorConfigurationUI

        public UserControl CreateConfigurationControl(FrameworkElement previewControl)
        {
            // The control is built and the handler attached only once; later calls return the same
            // instance and ignore a different preview control.
            if (m_ui == null)
            {
                m_ui = new PrivacyProtectionSettingsControl(previewControl);
                m_ui.ConfigurationUpdate += OnConfigurationUpdated;
            }
            return m_ui;
        }

        public void UpdateVideoDimensions(Resolution resolution)
        {
        }

        public MediaProcessorConfiguration UpdateConfiguration(MediaProcessorConfiguration configuration)
        {
            // The stored configuration is loaded into the controls and read back, so the result
            // always carries CurrentConfigurationVersion whatever version came in.
            m_ui.UpdateControlsFromSettings(VideoSurveillance.Common.Definitions.PrivacyProtectionSettings.Deserialize(configuration.SpecificConfig));
            var settings = m_ui.CreateSettingsFromControls(true);
            return new MediaProcessorConfiguration(VideoSurveillance.Common.Definitions.PrivacyProtectionSettings.CurrentConfigurationVersion, settings.Serialize());
        }

        public ConfigurationUpdate ResetConfiguration()
        {
            m_ui.ResetToDefaultValues();
            return GetConfigurationUpdate();
        }

        public event EventHandler<ConfigurationUpdateEventArgs> ConfigurationUpdate;

        #endregion

        private ConfigurationUpdate GetConfigurationUpdate()
        {
            // The same controls are read twice: the false reading feeds the first
            // MediaProcessorConfiguration and the true reading the second; what the flag changes
            // is decided by CreateSettingsFromControls.
            var reportedSettings = m_ui.CreateSettingsFromControls(false);
            var serviceSettings = m_ui.CreateSettingsFromControls(true);
            return new ConfigurationUpdate(new MediaProcessorConfiguration(VideoSurveillance.Common.Definitions.PrivacyProtectionSettings.CurrentConfigurationVersion, reportedSettings.Serialize()),
                                           new MediaProcessorConfiguration(VideoSurveillance.Common.Definitions.PrivacyProtectionSettings.CurrentConfigurationVersion, serviceSettings.Serialize()));
        }

        private void OnConfigurationUpdated(object sender, EventArgs e)
        {
            // The null-conditional call skips the work when nobody has subscribed.
            ConfigurationUpdate?.Invoke(this, new ConfigurationUpdateEventArgs(GetConfigurationUpdate()));
        }

        private PrivacyProtectionSettingsControl m_ui;
    }
}
