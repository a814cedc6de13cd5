/*
 * Shows training records for a chosen user and date range in a sortable list, and opens an edit
 * panel in a popup for adding or changing a record. fillComboWithUsers loads the user table and
 * the combo box. fillList then fetches records for the combo's user from the start of the start
 * date to the end of the end date, joining each record to that user table to get the trainee's
 * name. Clicking a column header sorts the list's default view by the mapped property, toggling
 * direction on repeated clicks. When the edit panel reports completion, an out animation runs and
 * its Completed handler closes the popup and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Collections;
using AC.AvalonControlsLibrary.Controls;
using EvroRo.Data;
using EvroRo.Utils;
using Galtalio.Desktop.Utils;
using Galtalio.Desktop.Data;



namespace EvroRo
{
    /// <summary>
    /// Interaction logic for TrainingRecordViewer.xaml
    /// </summary>
    public partial class TrainingRecordViewer : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Filled by fillComboWithUsers and reused by fillList's join, so the combo must be filled
        /// before the list is loaded; FillList keeps that order.
        /// </summary>
        private Galtalio.Desktop.Data.dsUsers dataSetUsers = new Galtalio.Desktop.Data.dsUsers();
        /// <summary>
        /// Maps a column header's text to the TrainingRecordViewRow property that Sort orders by;
        /// headers missing here cannot be sorted.
        /// </summary>
        Hashtable headerLookup = new Hashtable() {
            {"Name", "TraineeName"},
            {"Activity", "Activity"},
            {"Duration", "Duration"},
            {"Completed", "CompletedDate"}
        };
        TrainingRecordEdit trainingRecordEdit;
        BlurThis blurThis;
        /// <summary>
        /// Typed records as fetched from the data manager; kept so that the edit button can hand
        /// the original row, not a view row, to the editor.
        /// </summary>
        DataSetLessonPlan.TrainingRecordsDataTable trainingRecords = new DataSetLessonPlan.TrainingRecordsDataTable();

        /// <summary>
        /// Replaced by a new list on each fillList, so ItemsSource has to be reassigned after every
        /// load.
        /// </summary>
        private IList<TrainingRecordViewRow> trainingRecordView = new List<TrainingRecordViewRow>();
        #region Animations
        private Storyboard animationBounceIn;
        private Storyboard animationBounceOut;
        #endregion
        #region Popup references for DatePickers
        private Popup popupDatePickerStart;
        private Popup popupDatePickerEnd;
        #endregion

        /// <summary>
        /// The last sorted header and direction are remembered so that a second click on the same
        /// header reverses the order.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        public TrainingRecordViewer() {
            InitializeComponent();

            // The default range runs from one month ago to tomorrow; only the user combo is filled
            // here, and no records are loaded yet.
            datePickerStart.CurrentlySelectedDate = DateTime.Now.AddMonths(-1);
            datePickerEnd.CurrentlySelectedDate = DateTime.Now.AddDays(1);
            listViewCerts.ItemsSource = trainingRecordView;

            fillComboWithUsers(comboBoxUsers);

            animationBounceIn = AnimationHelper.CreateExpandIn();

            animationBounceOut = AnimationHelper.CreateExpandOut();
            // Closing the popup waits for the out animation to finish, so the panel is seen to
            // shrink before it vanishes.
            animationBounceOut.Completed += new EventHandler(animationBounceOut_Completed);
        }



        public void Dispose() {
        }

        /// <summary>
        /// Public entry for a reload; it also reselects All Users, because fillComboWithUsers
        /// always ends on that entry.
        /// </summary>
        public void FillList() {
            fillComboWithUsers(comboBoxUsers);
            fillList();
        }

        private void fillComboWithUsers(ComboBox comboFill) {
            comboFill.Items.Clear();

            ComboBoxItem c = new ComboBoxItem();
            c.Content = "All Users";
            // Tag 0 marks the All Users entry; fillList passes it as the user ID like any other.
            c.Tag = 0;
            int allAccountsIndex = comboFill.Items.Add(c);

            DataMgrSqliteCTV.Instance.DDM_FetchUsers(dataSetUsers);

            // Select with an empty filter returns all rows, here sorted by FullName, and each
            // item's Tag carries that user's UserID.
            foreach (dsUsers.vwUsersRow row in dataSetUsers.vwUsers.Select("", "FullName ASC")) {
                c = new ComboBoxItem();
                c.Content = row["FullName"].ToString();
                c.Tag = row["UserID"];
                comboFill.Items.Add(c);

            }
            comboFill.SelectedIndex = allAccountsIndex;
        }

        private void fillList() {
            try {

                trainingRecordView.Clear();

                // If nothing is selected the cast yields null and reading Tag throws; the catch
                // below logs it and shows the error details.
                int usersID = Convert.ToInt32((comboBoxUsers.SelectedItem as ComboBoxItem).Tag);
                trainingRecords.Rows.Clear();
                // The range is widened to whole days: a start picked at 14:30 becomes 00:00:00 of
                // its day, and an end becomes 23:59:59 of its day.
                DataMgrSqliteCTV.Instance.DDM_GetTrainingRecords(trainingRecords, StartOfDay(datePickerStart.CurrentlySelectedDate), EndOfDay(datePickerEnd.CurrentlySelectedDate), usersID);

                // This is an inner join on TraineeID against the loaded users, so a record whose
                // trainee is absent from dataSetUsers gets no row in the view.
                trainingRecordView = trainingRecords.Cast<DataSetLessonPlan.TrainingRecordsRow>().
                    Join(dataSetUsers.vwUsers.Cast<dsUsers.vwUsersRow>(), r => r.TraineeID, u => u.UserID, (r, u) => new TrainingRecordViewRow() {
                        RecordID = r.RecordID, TraineeName = u.FullName, Activity = r.Activity, Duration = r.Duration,
                        CompletedDate = r.CompletedDate, ToolTip = r.Description
                    }).
                    ToList();

                listViewCerts.ItemsSource = trainingRecordView;
            }
            catch (Exception ex) {
                string errorMessageHeader = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(errorMessageHeader, ex);
                ErrorDetails.Show(errorMessageHeader + "\n" + ex);
            }
        }

        /// <summary>
        /// Sorts the collection view that WPF keeps for the current ItemsSource instead of the list
        /// itself, replacing any earlier sort with this one key.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction) {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(listViewCerts.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }



        #region DateTimeLabourers
        private DateTime EndOfDay(DateTime day) {
            return new DateTime(day.Year, day.Month, day.Day, 23, 59, 59);
        }

        private DateTime StartOfDay(DateTime day) {
            return new DateTime(day.Year, day.Month, day.Day, 0, 0, 0);
        }
        #endregion


        /// <summary>
        /// Flat row bound by the list view; its property names are the sort keys used in
        /// headerLookup, so renaming one breaks sorting on that column.
        /// </summary>
        private class TrainingRecordViewRow {
            public int RecordID { get; set; }
            public string TraineeName { get; set; }
            public string Activity { get; set; }
            public int Duration { get; set; }
            public DateTime CompletedDate { get; set; }
            public string ToolTip { get; set; }
        }
        #region eventHandlers
        private void buttonNew_Click(object sender, RoutedEventArgs e) {
            try {
                // The editor is created once and kept in gridPopup; both New and Edit reuse it,
                // with Reset clearing the previous record first.
                if (trainingRecordEdit == null) {
                    trainingRecordEdit = new TrainingRecordEdit();
                    trainingRecordEdit.Margin = new Thickness(5);
                    trainingRecordEdit.EditComplete += new TrainingRecordEdit.EditCompleteEvent(trainingRecordEdit_EditComplete);
                    gridPopup.Children.Add(trainingRecordEdit);
                }
                trainingRecordEdit.Reset();

                // The popup is sized to the whole control and its own animation is off, since
                // animationBounceIn animates gridPopup instead.
                popUpEditRecord.Width = this.ActualWidth;
                popUpEditRecord.Height = this.ActualHeight;
                popUpEditRecord.PopupAnimation = PopupAnimation.None;
                popUpEditRecord.IsOpen = true;

               animationBounceIn.Begin(gridPopup);
            }
            catch (Exception ex) {
                string errorMessageHeader = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(errorMessageHeader, ex);
                ErrorDetails.Show(errorMessageHeader + "\n" + ex);
            }
        }

        private void buttonRecordEdit_Click(object sender, RoutedEventArgs e) {
            DataSetLessonPlan.TrainingRecordsRow row = null;
            try {
                // The edit button's Tag holds the record ID; First throws when no loaded record
                // matches it, and that is caught and shown like any other error.
                int recordID = Convert.ToInt32(((Button)sender).Tag);
                row =
                        (from r in trainingRecords.Cast<DataSetLessonPlan.TrainingRecordsRow>() where r.RecordID == recordID select r)
                        .First();
                if (row != null) {
                    if (trainingRecordEdit == null) {
                        trainingRecordEdit = new TrainingRecordEdit();
                        trainingRecordEdit.Margin = new Thickness(5);
                        trainingRecordEdit.EditComplete += new TrainingRecordEdit.EditCompleteEvent(trainingRecordEdit_EditComplete);
                        gridPopup.Children.Add(trainingRecordEdit);
                    }
                    trainingRecordEdit.Reset();
                    trainingRecordEdit.EditRecord(row);

                    popUpEditRecord.Width = this.ActualWidth;
                    popUpEditRecord.Height = this.ActualHeight;
                    popUpEditRecord.PopupAnimation = PopupAnimation.None;
                    popUpEditRecord.IsOpen = true;

                    animationBounceIn.Begin(gridPopup);
                }
            }
            catch (Exception ex) {
                string errorMessageHeader = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(errorMessageHeader, ex);
                ErrorDetails.Show(errorMessageHeader + "\n" + ex);
            }
        }

        /// <summary>
        /// Runs whether or not the edit was saved; the reload happens only after the out animation
        /// completes.
        /// </summary>
        void trainingRecordEdit_EditComplete(bool saved) {
            animationBounceOut.Begin(gridPopup);
        }

        void animationBounceOut_Completed(object sender, EventArgs e) {
            popUpEditRecord.IsOpen = false;
            fillList();
        }


        private void buttonFilter_Click(object sender, RoutedEventArgs e) {
            fillList();
        }


        private void datePickerStart_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e) {
            // Changes made while the control is hidden, such as the dates set in the constructor,
            // skip the cross-check and the popup handling.
            if (IsVisible) {
                if (e.NewDate > datePickerEnd.CurrentlySelectedDate) {
                    // A start after the end pushes the end to the day after the new start; the
                    // viewed month and year follow it so the calendar shows the new date.
                    datePickerEnd.CurrentlySelectedDate = e.NewDate.AddDays(1);
                    datePickerEnd.CurrentlyViewedMonth = datePickerEnd.CurrentlySelectedDate.Month;
                    datePickerEnd.CurrentlyViewedYear = datePickerEnd.CurrentlySelectedDate.Year;
                    datePickerEnd.ApplyTemplate();
                }
                // The picker popup closes only when the selected year is above 999; it is found
                // once by its template name and then cached.
                if (datePickerStart.CurrentlySelectedDate.Year > 999) {
                    if (popupDatePickerStart == null) {
                        popupDatePickerStart = datePickerStart.Template.FindName("Popup", datePickerStart) as Popup;
                    }
                    if (popupDatePickerStart != null) {
                        popupDatePickerStart.IsOpen = false;
                    }
                }
            }
        }


        private void datePickerEnd_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e) {
            if (IsVisible) {
                // Mirror of the start handler: an end before the start pulls the start back to the
                // day before the new end.
                if (e.NewDate < datePickerStart.CurrentlySelectedDate) {
                    datePickerStart.CurrentlySelectedDate = e.NewDate.AddDays(-1);
                    datePickerStart.CurrentlyViewedMonth = datePickerStart.CurrentlySelectedDate.Month;
                    datePickerStart.CurrentlyViewedYear = datePickerStart.CurrentlySelectedDate.Year;
                    datePickerStart.ApplyTemplate();
                }
                if (datePickerEnd.CurrentlySelectedDate.Year > 999) {
                    if (popupDatePickerEnd == null) {
                        popupDatePickerEnd = datePickerEnd.Template.FindName("Popup", datePickerEnd) as Popup;
                    }
                    if (popupDatePickerEnd != null) {
                        popupDatePickerEnd.IsOpen = false;
                    }
                }
            }
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e) {
            try {
                var headerClicked =
                          e.OriginalSource as GridViewColumnHeader;

                if (headerClicked == null || headerClicked.Column == null) return;

                ListSortDirection direction;
                string header = headerClicked.Column.Header as string;
                // Only headers listed in headerLookup sort; a click on any other header returns
                // here.
                if (!headerLookup.ContainsKey(header)) return;

                if (headerClicked != null) {
                    // A new header always starts ascending; the same header clicked again flips
                    // the last direction, so three clicks on Name give ascending, descending,
                    // ascending.
                    if (headerClicked != _lastHeaderClicked) {
                        direction = ListSortDirection.Ascending;
                    }
                    else {
                        if (_lastDirection == ListSortDirection.Ascending) {
                            direction = ListSortDirection.Descending;
                        }
                        else {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    header = headerLookup[header].ToString();
                    Sort(header, direction);

                    if (headerClicked != null) {

                        // Only one header shows an arrow: the previous one loses its template
                        // before the clicked one gets the up or down arrow template from
                        // resources.
                        if (_lastHeaderClicked != null) {
                            _lastHeaderClicked.Column.HeaderTemplate = null;
                        }
                        if (direction == ListSortDirection.Ascending) {
                            headerClicked.Column.HeaderTemplate =
                              this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                        }
                        else {
                            headerClicked.Column.HeaderTemplate =
                              this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                        }
                    }
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
            catch (Exception ex) {
                string errorMessageHeader = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(errorMessageHeader, ex);
                ErrorDetails.Show(errorMessageHeader + "\n" + ex);
            }
        }
        #endregion

        private void popUpEditRecord_Closed(object sender, EventArgs e) {
            // Disposing BlurThis on close pairs with its creation on open, and clearing the field
            // lets the next opening make a fresh one.
            if (blurThis != null)
                blurThis.Dispose();
            blurThis = null;
        }

        private void popUpEditRecord_Opened(object sender, EventArgs e) {
            if (blurThis == null) {
                blurThis = new BlurThis(this, 200);
            }
        }
    }
}
