// Stand-in for MahApps.Metro (not served by NuGet here): only the controls the three windows use,
// as plain WPF controls, with no themes or styles.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls {
    public class MetroWindow : Window {
    }

    public class MetroProgressBar : ProgressBar {
    }

    public class ToggleSwitch : CheckBox {
        public event RoutedEventHandler Toggled;

        /// <summary>
        /// Header reuses Content; MahApps keeps them separate.
        /// </summary>
        public object Header {
            get { return this.Content; }
            set { this.Content = value; }
        }

        public bool IsOn {
            get { return this.IsChecked == true; }
        }

        protected override void OnToggle() {
            base.OnToggle();
            this.Toggled?.Invoke(this, new RoutedEventArgs());
        }
    }
}
