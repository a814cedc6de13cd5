using System.Windows.Controls;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for HeadingRow.xaml
    /// </summary>
    public partial class HeadingRow : UserControl
    {
        /// <summary>
        /// Builds the header; its XAML gives each column a named caption label.
        /// </summary>
        public HeadingRow()
        {
            InitializeComponent();
        }
    }
}
