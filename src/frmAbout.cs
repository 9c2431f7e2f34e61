using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Nortetro.FinanceExplorer
{
	/// <summary>
	/// Interaction logic for frmAbout.xaml
	/// </summary>
	partial class frmAbout : Window
	{
        public frmAbout(Window parent) 
		{
            Owner = parent;
            InitializeComponent();

			// Reads Owner.Icon, so Owner has to be set before this line.
			picAppIcon.Source = Owner.Icon;
			setVersionInfo();
		}

		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			Util.OpenWebPage(e.Uri.AbsoluteUri);
		}

		private void setVersionInfo()
		{
			lblAppName.Content = Util.GetProductName();
			this.Title += Util.GetProductName();

			// The version is added after the name and a space.
			lblAppName.Content += " " + Util.GetFileVersion();

			lblCopyright.Content = Util.GetLegalCopyright();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WpfHelper.RemoveCloseButton(this);
		}
	}
}
