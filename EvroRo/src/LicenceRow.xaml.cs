/*
 * Shows one installed product as a row, with its name, version and licence mode and two buttons.
 * Initialize stores the product and its licence and then fills the row in one pass through
 * updateSelf. Both buttons carry the row in their Tag, so a handler can reach Product and License
 * from either button. Dispose only clears the two references.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Galtalio.Services.Content.Service.Data;
using Galtalio.Services.Content.Providable;

namespace EvroRo {

    public partial class LicenceRow : UserControl,IDisposable
    {
        private DataSetProduct.ProductRow _product;
        private ILicensable _license;

        public LicenceRow() {
            InitializeComponent();
        }

        public DataSetProduct.ProductRow Product { get { return _product; } }
        public ILicensable License { get { return _license; } }

        /// <summary>
        /// Product must not be null, because updateSelf reads its fields at once. License may be
        /// null, and then the licence button keeps its default look.
        /// </summary>
        public void Initialize(DataSetProduct.ProductRow Product, ILicensable License) {
            _product = Product;
            _license = License;
            updateSelf();
        }

        /// <summary>
        /// After this call the getters return null until Initialize runs again.
        /// </summary>
        public void Dispose() {
            _product = null;
            _license = null;
        }

        private void updateSelf() {
            this.buttonLaunchLicensing.Tag = this; this.buttonUninstall.Tag = this;
            this.textBlockName.Text = _product.Name; this.textBlockName.ToolTip = _product.Description;
            this.textBlockVersion.Text = "Version: " + _product.Version;
            this.textBlockLicense.Text = "License Mode: " + _product.License;
            
            if (_license!=null) {
                var Trial = _license.TrialDays;
                // The days are added only in trial status and when some remain. For example,
                // TrialDays 5 yields "License Mode: X, 5 days left".
                if (Trial > 0 && _product.ContentLicenseStatus == ContentLicenseStatus.LIC_TRAIL) {
                    this.textBlockLicense.Text += ", " + Trial + " days left";
                }
                // The status values are compared by their order, so any status at or past
                // INSTALL_OK counts as active.
                if (_product.ContentLicenseStatus >= ContentLicenseStatus.INSTALL_OK) {
                    this.buttonLaunchLicensing.Content = "Deactivate License"; this.buttonLaunchLicensing.IsEnabled = true;
                    this.buttonLaunchLicensing.Style = (System.Windows.Style)FindResource("ButtonGold");
                }
                else {
                    this.buttonLaunchLicensing.Style = (System.Windows.Style)FindResource("ButtonGreen");
                }
            }

            // This check comes after the licence block, so its text and style replace those set
            // there.
            if (_product.Version == "scorm") {
                this.buttonLaunchLicensing.IsEnabled = false;
                this.textBlockName.ToolTip = " ** This content was imported using 'Import SCORM' **";
                this.textBlockName.Foreground = new SolidColorBrush(Color.FromRgb(0xF8, 0xB9, 0x4F));
                this.textBlockVersion.Text = "";
                this.textBlockLicense.Text = "User Imported Course";
                this.buttonLaunchLicensing.Content = "Edit Information"; this.buttonLaunchLicensing.IsEnabled = true;
                this.buttonLaunchLicensing.Style = (System.Windows.Style)FindResource("ButtonGreen");
            }
            else if(_product.ContentStatus>ContentStatus.INSTALLED_OK){
                this.buttonLaunchLicensing.IsEnabled = false;
                this.textBlockName.Text += "   ** Error loading! **";
                this.textBlockName.ToolTip = " **Error loading! if problem persists uninstall and reinstall this package.**";
                this.textBlockName.Foreground = System.Windows.Media.Brushes.Red;
            }
        }
    }
}
