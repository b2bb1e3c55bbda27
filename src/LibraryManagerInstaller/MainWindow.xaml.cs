/*
 * Installer window that only loads its XAML and attaches an empty Loaded handler;
 * App.ShowMainWindow shows or hides it.
 */
using System.Windows;

namespace LibraryManagerInstaller {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: Window {
        public MainWindow() {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
