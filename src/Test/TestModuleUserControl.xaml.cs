/*
 * Holds the test module's edge-detection settings as four WPF dependency properties and turns
 * every change into a configuration update. Each property's change callback calls
 * RaiseConfigChanged, which packs the current flags into an EdgeDetectionConfig, serializes it to
 * a bit-flag string and raises ConfigurationUpdateEvent with version 1.0. EdgeDetectionConfig is
 * the string format shared with the configuration UI, and Reset restores the registered defaults.
 */
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;
using System;
using System.Windows;
using System.Windows.Controls;
using Lantedor.Sentinel.Common.Utilities;

namespace Lantedor.Media.Processor.PrivacyProtector.Test
{
    /// <summary>
    /// Stores the four flags as one integer written in decimal, with R as 1, G as 2, B as 4 and
    /// Reverse as 8, so red, green and blue without reverse serialize to "7".
    /// </summary>
    public class EdgeDetectionConfig
    {
        public bool R { get; set; }
        public bool G { get; set; }
        public bool B { get; set; }
        public bool Reverse { get; set; }
        public string Serialize()
        {
            int val = (R ? 0b0001 : 0b0000) +
                      (G ? 0b0010 : 0b0000) +
                      (B ? 0b0100 : 0b0000) +
                      (Reverse ? 0b1000 : 0b0000);
            return val.ToString();
        }
        public static EdgeDetectionConfig Deserialize(string s)
        {
            // int.Parse throws on empty or non-numeric text. Bits above the four flags are
            // ignored, so "23" reads back like "7".
            int config = int.Parse(s); 
            return new EdgeDetectionConfig(){
                R = (config & 0b0001) != 0,
                G = (config & 0b0010) != 0,
                B = (config & 0b0100) != 0,
                Reverse = (config & 0b1000) != 0
            };
        }
    }
    /// <summary>
    /// Interaction logic for TestModuleUserControl.xaml
    /// </summary>
    public partial class TestModuleUserControl : UserControl
    {

        /// <summary>
        /// Red, green and blue default to true and Reverse to false, matching the defaults the
        /// configuration UI applies when parsing fails.
        /// </summary>
        public static readonly DependencyProperty RProperty =
            DependencyProperty.Register("R", typeof(bool), typeof(TestModuleUserControl),
                new UIPropertyMetadata(true, OnRChanged));
        public static readonly DependencyProperty GProperty =
            DependencyProperty.Register("G", typeof(bool), typeof(TestModuleUserControl),
                new UIPropertyMetadata(true, OnGChanged));
        public static readonly DependencyProperty BProperty =
            DependencyProperty.Register("B", typeof(bool), typeof(TestModuleUserControl),
                new UIPropertyMetadata(true, OnBChanged));
        public static readonly DependencyProperty ReverseProperty =
            DependencyProperty.Register("Reverse", typeof(bool), typeof(TestModuleUserControl),
                new UIPropertyMetadata(false, OnReverseChanged));

        public bool R
        {
            get { return (bool) GetValue(RProperty); }
            set { SetValue(RProperty, value); }
        }
        public bool G
        {
            get { return (bool)GetValue(GProperty); }
            set { SetValue(GProperty, value); }
        }
        public bool B
        {
            get { return (bool)GetValue(BProperty); }
            set { SetValue(BProperty, value); }
        }
        public bool Reverse
        {
            get { return (bool)GetValue(ReverseProperty); }
            set { SetValue(ReverseProperty, value); }
        }

        public event EventHandler<ConfigurationUpdateEventArgs> ConfigurationUpdateEvent;


        public TestModuleUserControl(FrameworkElement previewControl)
        {
            InitializeComponent();
            m_previewControlPresenter.Content = previewControl;


        }

        private static void OnRChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TestModuleUserControl)?.RaiseConfigChanged();
        }
        private static void OnGChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TestModuleUserControl)?.RaiseConfigChanged();
        }
        private static void OnBChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TestModuleUserControl)?.RaiseConfigChanged();
        }
        private static void OnReverseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TestModuleUserControl)?.RaiseConfigChanged();
        }

        private void RaiseConfigChanged()
        {
            // Reads all four current values, so a change to one property still sends the full
            // configuration.
            var config = new EdgeDetectionConfig{R = R, G = G, B = B, Reverse = Reverse};
            ConfigurationUpdateEvent.Raise(this,
                new ConfigurationUpdateEventArgs(new ConfigurationUpdate(
                    new MediaProcessorConfiguration(new Version(1, 0), config.Serialize()))
                ));
        }

        public void Reset()
        {
            // Clearing a property that differs from its default changes its effective value, which
            // runs its change callback and raises a configuration update for each such property.
            ClearValue(RProperty);
            ClearValue(GProperty);
            ClearValue(BProperty);
            ClearValue(ReverseProperty);
        }
        
    }
}
