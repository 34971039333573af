/*
 * Bridges the host's configuration calls and the test module's WPF control. Changes the user makes
 * in the control are forwarded as ConfigurationUpdate events, while configurations pushed in
 * through UpdateConfiguration are written into the control with forwarding suppressed.
 * CreateConfigurationControl must run first, since the other methods use the control it stores.
 */
using System;
using System.Windows;
using Lantedor.Media.Processor.PrivacyProtector.Test;
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    public class TestModuleConfigurationUI : IMediaProcessorConfigurationUI
    {
        private TestModuleUserControl m_userControl;
        private bool m_isLocalUpdate;

        public event EventHandler<ConfigurationUpdateEventArgs> ConfigurationUpdate;

        public System.Windows.Controls.UserControl CreateConfigurationControl(FrameworkElement previewControl)
        {
            // Detaches the previous control so only the newest one forwards updates.
            if (m_userControl != null)
                m_userControl.ConfigurationUpdateEvent -= OnConfigurationUpdated;

            m_userControl = new TestModuleUserControl(previewControl);
            m_userControl.ConfigurationUpdateEvent += OnConfigurationUpdated;
            return m_userControl;
        }

        public void UpdateVideoDimensions(Resolution resolution)
        {
        }

        private void OnConfigurationUpdated(object sender, ConfigurationUpdateEventArgs e)
        {
            if (!m_isLocalUpdate)
            {
                ConfigurationUpdate?.Invoke(this, e);
            }
        }


        // The ethos of this method is: never crash.
        public MediaProcessorConfiguration UpdateConfiguration(MediaProcessorConfiguration configuration)
        {
            // Setting the control's properties below fires its change callbacks, and this flag
            // keeps those from being echoed back to the host.
            m_isLocalUpdate = true;

            try
            {
                // A null configuration or an empty specific string leaves the control's current
                // values untouched.
                if (!string.IsNullOrEmpty(configuration?.SpecificConfig))
                {
                    var cfg = EdgeDetectionConfig.Deserialize(configuration.SpecificConfig);
                    m_userControl.R = cfg.R;
                    m_userControl.G = cfg.G;
                    m_userControl.B = cfg.B;
                    m_userControl.Reverse = cfg.Reverse;
                }
            }
            catch (Exception) // there is nothing much we can do, just set to default.
            {
                // Any failure, such as non-numeric text, falls back to the control's registered
                // defaults.
                m_userControl.R = true;
                m_userControl.G = true;
                m_userControl.B = true;
                m_userControl.Reverse = false;
            }

            m_isLocalUpdate = false;
            return configuration;
        }

        public ConfigurationUpdate ResetConfiguration()
        {
            m_userControl.Reset();
            // After Reset the control holds its defaults, so this serializes to "7" under version
            // 1.0.
            var configuration = new MediaProcessorConfiguration(new Version(1, 0), new EdgeDetectionConfig { R = m_userControl.R, G = m_userControl.G, B = m_userControl.B, Reverse = m_userControl.Reverse }.Serialize());
            return new ConfigurationUpdate(configuration);
        }
    }
}
