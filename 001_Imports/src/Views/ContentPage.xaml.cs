using System.Windows;
using System.Windows.Controls;

namespace Imports.Views
{
	/// <summary>
	/// Interaction logic for ContentPage.xaml
	/// </summary>
	public partial class ContentPage : UserControl
	{
		/// <summary>
		/// Hosts the info panel and the home and log-out confirmation prompts.
		/// </summary>
		public ContentPage()
		{
			InitializeComponent();
		}
	}
}
