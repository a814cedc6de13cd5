using System.Windows.Controls;
namespace EvroRo {
	/// <summary>
	/// Interaction logic for InstalledComponentsHeaderRow.xaml
	/// </summary>
	public partial class InstalledComponentsHeaderRow : UserControl {
		public InstalledComponentsHeaderRow() {
			this.InitializeComponent();
		}
	}
}
