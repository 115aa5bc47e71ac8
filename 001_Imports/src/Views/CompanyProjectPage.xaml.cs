using Imports.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Imports.Views
{
	/// <summary>
	/// Interaction logic for CompanyProjectPage.xaml
	/// </summary>
	public partial class CompanyProjectPage : UserControl
	{
		/// <summary>
		/// Builds the company and project picker; the company list uses the project's own
		/// PlaceHolderComboBox control.
		/// </summary>
		public CompanyProjectPage()
		{
			InitializeComponent();
		}
	}
}
