/*
 * Provides a form for creating a training record or editing an existing one. Reset and Clear
 * prepare it for a new entry: they refill both user drop-downs from the users data set and load
 * the Activity and Location suggestion lists from the distinct values already stored. EditRecord
 * loads an existing row into the fields. Saving checks every field, writes a new record, and when
 * editing deletes the old row by its RecordID, so an edit is stored as an insert followed by a
 * delete. The editingRecord field carries the row being edited from EditRecord to the buttons.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using AC.AvalonControlsLibrary.Controls;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;
using System.Windows.Input;
using System.Diagnostics;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for TrainingRecordEdit.xaml
    /// </summary>
    public partial class TrainingRecordEdit : UserControl, IDisposable
    {
        /// <summary>
        /// Raised by save with true, and by cancel and delete with false, so the host can leave the
        /// editor.
        /// </summary>
        public delegate void EditCompleteEvent(bool saved);
        public event EditCompleteEvent EditComplete;

        /// <summary>
        /// The list loaded by the last Reset; Reset replaces the instance, so a caller holding an
        /// earlier reference keeps the old list.
        /// </summary>
        public IList<string> CommonActivities
        {
            get { return commonActivities; }
        }


        /// <summary>
        /// Filled by fillComboWithUsers and searched by EditRecord for the creator, so Reset must
        /// run before EditRecord or that lookup finds no rows.
        /// </summary>
        dsUsers dataSetUsers = new dsUsers();
        IList<string> commonActivities = new List<string>();
        IList<string> commonLocations = new List<string>();
        Popup popupDatePickerCompleted;
        Storyboard animationBounceIn;
        /// <summary>
        /// Null when entering a new record; when set, save and delete remove this row by its
        /// RecordID.
        /// </summary>
        Data.DataSetLessonPlan.TrainingRecordsRow editingRecord;

        public TrainingRecordEdit()
        {
            InitializeComponent();

            // FindResource throws if the storyboard key is not in the control's resources.
            animationBounceIn = (Storyboard)this.FindResource("AnimationBounceIn");
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reset everything, and leave it in its original default state
        /// Designed to be called on entering the view again to edit different records
        /// </summary>
        public void Reset()
        {
            labelHeader.Content = "Enter a new Training Record";
            // Each call refetches the users into dataSetUsers and rebuilds the items, which also
            // drops any previous selection.
            fillComboWithUsers(comboBoxTrainee);
            fillComboWithUsers(comboBoxCompetentPerson);
            commonActivities = Data.DataMgrSqliteCTV.Instance.DDM_GetUniqueColumnInfo("TrainingRecords", "Activity");
            commonLocations = Data.DataMgrSqliteCTV.Instance.DDM_GetUniqueColumnInfo("TrainingRecords", "Location");
            textBoxActivity.ItemsSource = commonActivities;
            textBoxLocation.ItemsSource = commonLocations;

            // Undoes the hiding done by EditRecord.
            comboBoxTrainee.Visibility = Visibility.Visible;

            if (Login.UserLoggedIn != null)
                textBoxCreatedBy.Text = Login.UserLoggedIn.FullName;

            // Set even when UserLoggedIn is null; save converts this Tag to the CreatorID.
            textBoxCreatedBy.Tag = Login.UserIdLoggedIn;

            editingRecord = null;
        }

        /// <summary>
        /// Clear all fields almost scorched earth, but leaving users in their drop-downs
        /// </summary>
        public void Clear()
        {
            // Reset leaves the text fields alone, so they are blanked here afterwards.
            Reset();

            textBoxActivity.Text = String.Empty;
            textBoxDescription.Text = String.Empty;
            textBoxDuration.Text = String.Empty;
            textBoxLocation.Text = String.Empty;
            // "NA" is non-empty, so the score check on save passes without further input.
            textBoxScore.Text = "NA";
            datePickerCompleted.CurrentlySelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Load a TrainingRecords row into the editor fields
        /// </summary>
        /// <param name="record"></param>
        public void EditRecord(Data.DataSetLessonPlan.TrainingRecordsRow record)
        {
            labelHeader.Content = "Edit an existing Training Record";

            // store the record so when save is hit we delete this and create a new record
            editingRecord = record;

            // get Trainee name based on ID
            var trainee = (from c in System.Linq.Enumerable.Cast<ComboBoxItem>(comboBoxTrainee.Items) where Convert.ToInt32(c.Tag) == record.TraineeID select c).FirstOrDefault();

            // With no user matching the Tag, the combo keeps no selection after Reset, and save
            // will refuse the record.
            if (trainee != null)
                comboBoxTrainee.SelectedItem = trainee;

            // Hidden keeps its layout space and its selection, which is still read on save, but
            // the trainee cannot be changed during an edit.
            comboBoxTrainee.Visibility = Visibility.Hidden;

            // get Competent person based on ID
            var competentPerson = (from c in System.Linq.Enumerable.Cast<ComboBoxItem>(comboBoxCompetentPerson.Items) where Convert.ToInt32(c.Tag) == record.CompetentPersonID select c).FirstOrDefault();

            if (competentPerson != null)
                comboBoxCompetentPerson.SelectedItem = competentPerson;

            // fill in other fields
            textBoxActivity.Text = record.Activity;
            textBoxDescription.Text = record.Description;
            textBoxLocation.Text = record.Location;
            // Shown as text; save parses it back with Int32.TryParse.
            textBoxDuration.Text = record.Duration.ToString();
            textBoxScore.Text = record.Score;
            datePickerCompleted.CurrentlySelectedDate = record.CompletedDate;

            // get creator name
            var u = (from c in dataSetUsers.vwUsers.Cast<dsUsers.vwUsersRow>() where c.UserID == record.CreatorID select c).First();
            // First() throws if the creator is not in dataSetUsers; this method has no catch, so
            // the exception reaches the caller.
            textBoxCreatedBy.Text = u.FullName;
            textBoxCreatedBy.Tag = u.UserID;

        }

        /// <summary>
        /// Determine whether the delete button is not collapsed (normally will be set to false for new
        /// record addition)
        /// </summary>
        public bool DeleteIsVisible
        {
            get
            {
                // Hidden and Collapsed both count as not visible.
                if (buttonDelete.Visibility != System.Windows.Visibility.Visible)
                    return false;
                else return true;
            }
            set
            {
                // Collapsed rather than Hidden, so the button gives up its layout space.
                buttonDelete.Visibility = (value) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Animate a single dependency prop of one element
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="depProp"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="durationMS"></param>
        private void animateIt(UIElement elem, DependencyProperty depProp, double from, double to, int durationMS)
        {
        }

        /// <summary>
        /// Fill combo boxes with users
        /// </summary>
        /// <param name="comboFill"></param>
        private void fillComboWithUsers(ComboBox comboFill)
        {
            comboFill.Items.Clear();

            DataMgrSqliteCTV.Instance.DDM_FetchUsers(dataSetUsers);

            // An empty filter returns every row, sorted by FullName.
            foreach (DataRow u in dataSetUsers.vwUsers.Select("", "FullName ASC"))
            {
                var cbItem = new ComboBoxItem();
                cbItem.Content = u["FullName"].ToString();
                // The raw UserID value is kept, and callers convert it with Convert.ToInt32 when
                // matching or saving.
                cbItem.Tag = u["UserID"];

                comboFill.Items.Add(cbItem);
            }
        }

        #region Event handlers

        private void datePickerCompleted_SelectedDateChanged(object sender, DateSelectedChangedRoutedEventArgs e)
        {
            var d = (AC.AvalonControlsLibrary.Controls.DatePicker)sender;

            // Skips changes made while the control is not shown, such as those from Clear.
            if (IsVisible)
            {
                if (d.CurrentlySelectedDate.Year > 999)
                {
                    // The popup is looked up once by its template name and cached; if the template
                    // has no part named "Popup" it stays null and the lookup is retried on the
                    // next change.
                    if (popupDatePickerCompleted == null)
                    {
                        popupDatePickerCompleted = (Popup)d.Template.FindName("Popup", d);
                    }

                    // this means a good Date has been selected.........    

                    if (popupDatePickerCompleted != null)
                        popupDatePickerCompleted.IsOpen = false;
                }

            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every check below appends to errMessage, so the user sees all the problems in
                // one message.
                int durationInt = 0;

                string errMessage = string.Empty;

                if (comboBoxTrainee.SelectedIndex < 0)
                {
                    errMessage += "*A Trainee must be entered from the drop-down.\n";
                }

                if (comboBoxCompetentPerson.SelectedIndex < 0)
                {
                    errMessage += "*A Competent Person must be entered from the drop-down.\n";
                }

                if (textBoxActivity.Text.Length <= 0)
                {
                    errMessage += "*Activity is empty, enter some text to describe the training.\n";
                }

                if (textBoxDescription.Text.Length <= 0)
                {
                    errMessage += "*Description is empty, enter some descriptive text that outlines the training.\n";
                }

                if (textBoxLocation.Text.Length <= 0)
                {
                    errMessage += "*Location is empty, enter where the training took place.\n";
                }

                // Example: "90" passes; "0", "-5", "1.5" and "abc" all fail, either in TryParse or
                // in the positive test.
                if ((textBoxDuration.Text.Length <= 0) || (Int32.TryParse(textBoxDuration.Text, out durationInt) == false) || (durationInt <= 0))
                {
                    errMessage += "-Duration must be a positive number of minutes.\n";
                }

                if (textBoxScore.Text.Length <= 0)
                {
                    errMessage += "-Score is empty, either enter 'NA' for not applicable, or enter something that represents a score.\n";
                }

                if (errMessage != string.Empty)
                {
                    MessageBoxEX.Show("The following issues prevent saving of the record:\n" + errMessage, "Error Saving Record", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
               

                // save it!

                DataMgrSqliteCTV.Instance.DDM_SetTrainingRecord(
                    Convert.ToInt32(((ComboBoxItem)comboBoxTrainee.SelectedItem).Tag),
                    Convert.ToInt32(((ComboBoxItem)comboBoxCompetentPerson.SelectedItem).Tag),
                    textBoxActivity.Text,
                    textBoxDescription.Text,
                    textBoxLocation.Text,
                    durationInt,
                    textBoxScore.Text,
                    datePickerCompleted.CurrentlySelectedDate,
                    Convert.ToInt32(textBoxCreatedBy.Tag));

                // The delete runs after the insert, so if the insert throws, the catch is reached
                // and the old row survives.
                if (editingRecord != null)
                    DataMgrSqliteCTV.Instance.DDM_DeleteTrainingRecord(editingRecord.RecordID);

                editingRecord = null;
                // Closing this popup raises popUpSaved_Closed, which calls Reset for the next
                // entry.
                popUpSaved.IsOpen = true;

                animationBounceIn.Begin(borderSaveSuccess);

                if (EditComplete != null)
                    EditComplete(true);

            }
            catch (Exception ex)
            {
                // Builds a "ControlName.buttonSave_Click" style tag for the log entry and the
                // error dialog.
                var fullMethodName = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(fullMethodName, ex);
                ErrorDetails.Show(fullMethodName + "\n" + ex);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clear calls Reset, which also nulls this field; the field is cleared here as well.
            editingRecord = null;
            Clear();

            if (EditComplete != null)
                EditComplete(false);

        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For a new record nothing is deleted, but EditComplete(false) is still raised.
                if (editingRecord != null)
                    DataMgrSqliteCTV.Instance.DDM_DeleteTrainingRecord(editingRecord.RecordID);

                if (EditComplete != null)
                    EditComplete(false);
            }
            catch (Exception ex)
            {
                var fullMethodName = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(fullMethodName, ex);
                ErrorDetails.Show(fullMethodName + "\n" + ex);
            }
        }


        private void buttonSaveSuccess_Click(object sender, RoutedEventArgs e)
        {
            // The Reset that follows runs in the Closed handler rather than here.
            popUpSaved.IsOpen = false;
        }

        private void popUpSaved_Closed(object sender, EventArgs e)
        {
            // Reset leaves the text fields filled, so the last values remain after a save.
            Reset();
        }

        #endregion Event handlers

        private void TextBoxNumericOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int result = 0;
            // Each typed chunk must parse as an Int32, so digits are accepted while a lone "-" or
            // "." is rejected; this only filters typed text passing through this preview event.
            e.Handled = !Int32.TryParse(e.Text, out result);
        }


    }
}
