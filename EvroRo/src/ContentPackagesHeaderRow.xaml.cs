using System.Windows.Controls;
namespace EvroRo {
	/// <summary>
	/// Interaction logic for ContentPackagesHeaderRow.xaml
	/// </summary>
	public partial class ContentPackagesHeaderRow : UserControl {
		public ContentPackagesHeaderRow() {
			// InitializeComponent builds lblHeader from XAML; set its content only after this
			// call.
			this.InitializeComponent();
		}
	}
}
