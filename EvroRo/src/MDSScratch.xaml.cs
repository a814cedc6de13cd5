using System.Windows.Controls;
namespace EvroRo {
	/// <summary>
	/// Interaction logic for MDSScratch.xaml
	/// </summary>
	public partial class MDSScratch : UserControl {
		public MDSScratch() {
			// InitializeComponent creates stackPanel1, label1 and label2 from XAML; touching them
			// before this call fails.
			this.InitializeComponent();
		}
	}
}
