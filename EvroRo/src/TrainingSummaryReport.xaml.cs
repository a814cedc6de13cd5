using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;

using AC.AvalonControlsLibrary.Controls;

using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for TrainingSummaryReport.xaml
    /// </summary>
    public partial class TrainingSummaryReport : UserControl, IDisposable
    {
        private Popup popupDatePickerStart;
        private Popup popupDatePickerEnd;
        private dsUsers dataSetUsers = new dsUsers();


        private string reportTemplateXaml = "";

        public TrainingSummaryReport()
        {
            InitializeComponent();
            // use the xaml from the template to create the report sections for each user.  
            reportTemplateXaml 
                = XamlWriter.Save(sectionUserSummaryTemplate);
        }

        public void Dispose()
        {
        }

        private void FillReport()
        {
            try
            {

                runFromDate.Text = datePickerStart.CurrentlySelectedDate.ToShortDateString();
                runToDate.Text = datePickerEnd.CurrentlySelectedDate.ToShortDateString();

                // clear out the last report
                sectionAllSummaries.Blocks.Clear();
                // expose viewer in case it has been hidden
                gridViewer.Visibility = Visibility.Visible;

                // Cross-user training summary table
                var dataSetCombined = new DataSetLessonPlan.UserCombinedTrainingViewDataTable();
                // The "All Users" item carries a Tag of 0. The other items carry a real UserID.
                var userID = Convert.ToInt32(((ComboBoxItem)comboBoxUsers.SelectedItem).Tag);

                // The range covers whole days. For example, a start of 3 Mar 14:20 becomes 3 Mar
                // 00:00:00, and an end of 5 Mar becomes 5 Mar 23:59:59.
                DataMgrSqliteCTV.Instance.DDM_GetUserCombinedTrainingView(dataSetCombined,
                    this.StartOfDay(datePickerStart.CurrentlySelectedDate), this.EndOfDay(datePickerEnd.CurrentlySelectedDate), userID);

                // Sorting by name and then UserID keeps each user's rows together even when two
                // users share a full name. The loop below starts a new section only when UserID
                // changes, so it depends on that grouping.
                var rowsOrderedByUser = dataSetCombined.Select("","UserFullName ASC, UserID ASC, Date ASC")
                                           .Cast<DataSetLessonPlan.UserCombinedTrainingViewRow>()
                                           .Select(r => r).ToList();

                // Aggregate into user-specific section
                Section userSectionToAdd = new Section();
                // -1 acts as a "no user yet" marker, so the first row always opens a section. This
                // relies on no real UserID being -1.
                int lastUserID = -1;
                foreach (var row in rowsOrderedByUser)
                {
                    // track change of user
                    if (lastUserID != row.UserID)
                    {
                        // Add a section with user name and company (with the template report structure)
                        userSectionToAdd = (Section)XamlReader.Parse(reportTemplateXaml);
                        userSectionToAdd.Name = "sectionUserSummary";

                        // set the user name
                        var runTraineeName = (Run)userSectionToAdd.FindName("runTraineeName");
                        runTraineeName.Text = row.UserFullName;

                        // set user company
                        var runTraineeCompany = (Run)userSectionToAdd.FindName("runTraineeCompany");
                        // dataSetUsers is filled by fillComboWithUsers on Loaded, so it must be
                        // loaded before a report is built. First() throws when the user is missing
                        // from it; the catch below then shows the error, and the sections already
                        // added stay in the report.
                        runTraineeCompany.Text = dataSetUsers.vwUsers.Cast<dsUsers.vwUsersRow>().Where(u => u.UserID == row.UserID).Select(u => u.Department).First();

                        sectionAllSummaries.Blocks.Add(userSectionToAdd);
                    }
                    lastUserID = row.UserID;
                    // Add row to user-specific section's flow document content

                    var newRow = CreateFormattedRow(

                        new List<string> { row.Activity, 
                                           row.Description,
                                           row.CompetentPerson, 
                                           row.Score, 
                                           row.Duration.ToString(), 
                                           row.Date.ToShortDateString() });
                    // Data rows go into their own row group so the header group in the template
                    // stays first. The cell order above must match the header: Activity,
                    // Description, Competent Person, Score, Duration, Date.
                    var contentRowGroup = (TableRowGroup)userSectionToAdd.FindName("tableRowGroupRows");
                    contentRowGroup.Rows.Add(newRow);
                }
            }
            catch (Exception ex)
            {
                // This gives, for example, "userControlTrainingSummaryReport.FillReport", which is
                // used for both the log entry and the error dialog.
                string methodName = this.Name + "." + MethodInfo.GetCurrentMethod().Name;

                CDELogging.CDELOG_WriteLogEntry(methodName, ex);
                ErrorDetails.Show(methodName + "\n" + ex.ToString());
            }
        }

        /// <summary>
        /// One cell is created per string, in list order.
        /// </summary>
        private TableRow CreateFormattedRow(IList<string> cells)
        {
            TableRow row = new TableRow();
            foreach (string item in cells)
            {
                row.Cells.Add(new TableCell(new Paragraph(new Run(item))));
            }

            return row;
        }

        /// <summary>
        /// The list always starts with "All Users" (Tag 0), followed only by users who have
        /// training records, sorted by FullName. This method also fills dataSetUsers, which
        /// FillReport uses for the department lookup.
        /// </summary>
        private void fillComboWithUsers(ComboBox comboFill)
        {
            comboFill.Items.Clear();
            ComboBoxItem comboAllUsersBoxItem = new ComboBoxItem();
            comboAllUsersBoxItem.Content = "All Users";
            comboAllUsersBoxItem.Tag = 0;
            int indexOfAllItems = comboFill.Items.Add(comboAllUsersBoxItem);

            // gather users in this database with training records
            var usersWithTraining = DataMgrSqliteCTV.Instance.DDM_GetUserIDsWithTraining();

            // gather all users 
            DataMgrSqliteCTV.Instance.DDM_FetchUsers(dataSetUsers);
            foreach (DataRow row in dataSetUsers.vwUsers.Select("", "FullName ASC"))
            {
                var vwUsersRow = (dsUsers.vwUsersRow)row;
                if (usersWithTraining.Contains(vwUsersRow.UserID))
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = vwUsersRow.FullName;
                    comboBoxItem.Tag = vwUsersRow.UserID;
                    comboFill.Items.Add(comboBoxItem);
                }
            }

            comboFill.SelectedIndex = indexOfAllItems;
        }

        // assume day=midnight at beginning of the day, so change date to be 23:59:59
        private DateTime EndOfDay(DateTime day)
        {
            return new DateTime(day.Year, day.Month, day.Day, 23, 59, 59);
        }

        // assume day=midnight at beginning of the day, so change date to be 00:00:00
        private DateTime StartOfDay(DateTime day)
        {
            // assume day=midnight
            return new DateTime(day.Year, day.Month, day.Day, 0, 0, 0);
        }

        private void buttonFilter_Click(object sender, RoutedEventArgs e)
        {
            FillReport();
        }

        private void datePickerStart_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                // implement a soft limit - set the end date automatically when the start is after the end date
                if (e.NewDate > datePickerEnd.CurrentlySelectedDate)
                {
                    // Setting the end one day after the new start keeps the end handler's "end
                    // before start" check false. For example, a start of 10 Mar with an end of 5
                    // Mar moves the end to 11 Mar.
                    datePickerEnd.CurrentlySelectedDate = e.NewDate.AddDays(1);
                    datePickerEnd.CurrentlyViewedMonth = datePickerEnd.CurrentlySelectedDate.Month;
                    datePickerEnd.CurrentlyViewedYear = datePickerEnd.CurrentlySelectedDate.Year;
                    datePickerEnd.ApplyTemplate();
                }

                // a little bit of an undocumented hack: tickle the popup to get it to close, or else
                // another call to click on the control will not re-display the menu.
                if (datePickerStart.CurrentlySelectedDate.Year > 999)
                {
                    // The popup is looked up in the template once and then cached. It stays null
                    // if the template has no part named "Popup", hence the check below.
                    if (popupDatePickerStart == null)
                    {
                        popupDatePickerStart = (Popup)datePickerStart.Template.FindName("Popup", datePickerStart);
                    }
                    if (popupDatePickerStart != null)
                    {
                        popupDatePickerStart.IsOpen = false;
                    }
                }
            }


        }

        private void datePickerEnd_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                // implement a soft limit - set the start date automatically when the end is before the start date
                if (e.NewDate < datePickerStart.CurrentlySelectedDate)
                {
                    // Setting the start one day before the new end keeps the start handler's
                    // "start after end" check false.
                    datePickerStart.CurrentlySelectedDate = e.NewDate.AddDays(-1);
                    datePickerStart.CurrentlyViewedMonth = datePickerStart.CurrentlySelectedDate.Month;
                    datePickerStart.CurrentlyViewedYear = datePickerStart.CurrentlySelectedDate.Year;
                    datePickerStart.ApplyTemplate();
                }

                // a little bit of an undocumented hack: tickle the popup to get it to close, or else
                // another call to click on the control will not re-display the menu.
                if (datePickerEnd.CurrentlySelectedDate.Year > 999)
                {
                    if (popupDatePickerEnd == null)
                    {
                        popupDatePickerEnd = (Popup)datePickerEnd.Template.FindName("Popup", datePickerEnd);
                    }
                    if (popupDatePickerEnd != null)
                    {
                        popupDatePickerEnd.IsOpen = false;
                    }
                }
            }
        }

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pdlg = new PrintDialog();
            if (pdlg.ShowDialog() == true)
            {
                // save the old page values so that we can restore them
                var oldPageHeight = flowdocReader.Document.PageHeight;
                var oldPageWidth = flowdocReader.Document.PageWidth;
                var oldPagePadding = flowdocReader.Document.PagePadding;
                var oldColumnGap = flowdocReader.Document.ColumnGap;
                var oldColumnWidth = flowdocReader.Document.ColumnWidth;

                // change the printable area given our own headers to give all the room possible, and without columns
                flowdocReader.Document.PageHeight = pdlg.PrintableAreaHeight;
                flowdocReader.Document.PageWidth = pdlg.PrintableAreaWidth;
                flowdocReader.Document.PagePadding = new Thickness(40);
                // Making the column width equal the full content width forces a single column. For
                // example, an 816-wide page minus 40 + 40 padding gives 736.
                flowdocReader.Document.ColumnWidth = flowdocReader.Document.PageWidth - flowdocReader.Document.PagePadding.Left - flowdocReader.Document.PagePadding.Right;

                // swap out the document for the document paginator during print
                var docToPrint = flowdocReader.Document;
                // The document is detached from the reader while the paginator prints it and is
                // reattached below. The on-screen page settings are restored only after it is back
                // in the reader.
                flowdocReader.Document = null;
                var paginatorToPrint = new HeaderedFlowDocumentPaginator(docToPrint);

                pdlg.PrintDocument(paginatorToPrint, "User Training Summary Report");

                // set back the original document
                flowdocReader.Document = docToPrint;
                // restore old values
                flowdocReader.Document.PageHeight = oldPageHeight;
                flowdocReader.Document.PageWidth = oldPageWidth;
                flowdocReader.Document.PagePadding = oldPagePadding;
                flowdocReader.Document.ColumnGap = oldColumnGap;
                flowdocReader.Document.ColumnWidth = oldColumnWidth;

            }
        }

        private void userControlTrainingSummaryReport_Loaded(object sender, RoutedEventArgs e)
        {
            // The default range runs from one month ago to tomorrow.
            datePickerStart.CurrentlySelectedDate = DateTime.Now.AddMonths(-1);
            datePickerEnd.CurrentlySelectedDate = DateTime.Now.AddDays(1);
            // This must run before any report is built, because it loads dataSetUsers.
            fillComboWithUsers(comboBoxUsers);
            // hide the report area until the filter is applied
            gridViewer.Visibility = Visibility.Hidden;
            // clear out the report
            sectionAllSummaries.Blocks.Clear();
        }
    }
}
