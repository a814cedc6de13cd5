using System;
using System.Windows.Controls;
using EvroRo.PackageTransfer;

namespace EvroRo.Updater
{
    /// <summary>
    /// Interaction logic for SelectUpdateRow.xaml: one downloaded update in the updater's list.
    /// </summary>
    public partial class SelectUpdateRow : UserControl
    {
        private string name;
        private string version;

        public Guid ProductUID { get; private set; }

        public EPackageType Type { get; private set; }

        public string InstallerLocation { get; private set; }

        public SelectUpdateRow(Guid productUid, EPackageType type, string name, string version, string installerLocation)
        {
            ProductUID = productUid;
            Type = type;
            this.name = name;
            this.version = version;
            InstallerLocation = installerLocation;

            InitializeComponent();
        }

        /// <summary>
        /// Must be called after construction to show the update's name and version.
        /// </summary>
        public void Initialize()
        {
            textBlockName.Text = name;
            textBlockVersion.Text = version;
        }
    }
}
