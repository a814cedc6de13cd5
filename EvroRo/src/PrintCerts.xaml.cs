using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvroRo.Data;
using Galtalio.Desktop.Utils;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for PrintCerts.xaml: the passed and completed modules of a date range,
    /// each with a button that shows its certificate in the print viewer.
    /// </summary>
    public partial class PrintCerts : UserControl, IDisposable
    {
        DataSetLessonPlan.PrintCertViewDataTable certificates = new DataSetLessonPlan.PrintCertViewDataTable();

        public PrintCerts()
        {
            InitializeComponent();
            datePickerStart.CurrentlySelectedDate = DateTime.Now.AddMonths(-1);
            datePickerEnd.CurrentlySelectedDate = DateTime.Now.AddDays(1);
        }

        /// <summary>
        /// The popup the certificate is shown in; its Tag is the element it blurs.
        /// </summary>
        public Popup PopUpPrintCert { get; set; }

        public void Dispose()
        {
            certificates.Clear();
        }

        private void fillList()
        {
            try
            {
                listViewCerts.ItemsSource = null;
                certificates.Clear();
                DataMgrSqliteCTV.Instance.DDM_GetPrintCertView(certificates, datePickerStart.CurrentlySelectedDate.Date,
                    datePickerEnd.CurrentlySelectedDate.Date.AddDays(1).AddSeconds(-1), 0);
                listViewCerts.ItemsSource = certificates;
            }
            catch (Exception ex)
            {
                string methodName = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(methodName, ex);
                ErrorDetails.Show(methodName + "\n" + ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            fillList();
        }

        private void buttonFilter_Click(object sender, RoutedEventArgs e)
        {
            fillList();
        }

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            // The list shows the table's rows through its default view, so the Tag is a DataRowView.
            DataSetLessonPlan.PrintCertViewRow cert = (DataSetLessonPlan.PrintCertViewRow)((System.Data.DataRowView)((Button)sender).Tag).Row;
            // A module of a product that is not reportable prints in trial mode.
            bool trialMode = (cert.Reportable > 0) ? false : true;
            PrintViewer.Show(PopUpPrintCert, cert.CurriculumName, cert.ModuleName, cert.TimeSpent.ToString() + " minutes",
                cert.FullName, cert.Score.ToString(), cert.Department, cert.Date.ToString(), trialMode);
        }
    }
}
