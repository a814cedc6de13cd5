using System.Windows.Controls;
namespace EvroRo {
	/// <summary>
	/// Interaction logic for UpdatesHeaderRow.xaml
	/// </summary>
	public partial class UpdatesHeaderRow : UserControl {
		public UpdatesHeaderRow() {
			// InitializeComponent loads the XAML and assigns imageIcon and lblHeader, so they are
			// null until it runs.
			this.InitializeComponent();
		}
	}
}
