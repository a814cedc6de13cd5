using System.Windows.Controls;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for GroupRow.xaml: the header row of a curriculum in the lesson plan,
    /// whose button expands and collapses the curriculum's rows.
    /// </summary>
    public partial class GroupRow : UserControl
    {
        private bool expanded = true;

        public GroupRow()
        {
            this.InitializeComponent();
            // The lesson plan finds the row from the button's Tag.
            this.buttonExpand.Tag = this;
        }

        public int CurriculumID { get; set; }

        public int ActivityID { get; set; }

        /// <summary>
        /// Rows start visible, so a new group is expanded.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                expanded = value;
                this.buttonExpand.Content = expanded ? "-" : "+";
            }
        }
    }
}
