/*
 * Shows the installed version number and changelog from DARTUpdate after a successful install.
 */
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using AppUpdater.UI.Helpers;

namespace AppUpdater.UI.Views {
    /// <summary>
    /// Interaction logic for ReleaseNotesWindow.xaml
    /// </summary>
    public partial class ReleaseNotesWindow : MetroWindow {
        public ReleaseNotesWindow() {
            InitializeComponent();
            ReleaseNotesTitle.Text = DARTUpdate.newVersion + " Release Notes";
            ReleaseNotesTextBlock.Text = DARTUpdate.changelog;
        }

        /// <summary>
        /// Ends the whole application.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }
    }
}
