using InstallerCommons;
using PipeCommons;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace LibraryManagerInstaller
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			Loaded += MainWindow_Loaded;
		}

		/// <summary>
		/// Nothing runs on load; the log text box is filled by App.LogMessage.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
