/*
 * Shows one lesson-plan module as a row. Assigning Module stores the row, puts it in the Tag of
 * all four buttons, and refreshes the title, status, duration, time spent, check image and button
 * states from its fields. PresenterEnabled is only read during that refresh, so it must be set
 * before Module to take effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galtalio.Desktop.Logging;
using EvroRo.Data;
using Galtalio.Desktop.Data;

using System.Windows.Media.Effects;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for ModuleRow.xaml
    /// </summary>
    public partial class ModuleRow : UserControl
    {
        private DataSetLessonPlan.LessonPlanViewRow currentModule;
        public bool PresenterEnabled { get; set; }

        public DataSetLessonPlan.LessonPlanViewRow Module {
            get {
                return currentModule;
            }
            set {
                currentModule = value;
                updateSelf();
            }
        }

        public ModuleRow()
        {
            this.InitializeComponent();
        }


        private void updateSelf()
        {
            this.buttonLaunch.Tag = currentModule;
            this.buttonCert.Tag = currentModule;
            this.buttonOverview.Tag = currentModule;
            this.buttonPresenter.Tag = currentModule;

            // This hides the certificate button and clears the check first, so a row given a new
            // module shows them only when that module is passed or completed.
            this.buttonCert.Visibility = Visibility.Hidden;
            this.imageModule.Style = null;
            
            this.labelTitle.Content = currentModule.ModuleName;

            if (this.PresenterEnabled) {
                this.buttonPresenter.Visibility = Visibility.Visible;
            } else {
                this.buttonPresenter.Visibility = Visibility.Collapsed;
            }
           

            // A null status becomes the "<NULL>" marker so it can be told apart from a real
            // status. It leaves the label at "Not Started". Any other status that is not passed or
            // completed shows "In Progress".
            string tmpStatus = currentModule.IsLessonStatusNull() ? "<NULL>" :currentModule.LessonStatus ;
            string completed = "Not Started"; 
            // A passed or completed module gets the certificate button and the check image even
            // with no completion date. In that case its label reads "In Progress" rather than a
            // month.day.year date.
            if (tmpStatus == "passed" || tmpStatus == "completed") {
                if (!currentModule.IsCompletedDateNull()) {
                    completed = currentModule.CompletedDate.ToString("MM.dd.yyyy");
                } else {
                    completed = "In Progress";
                }
                this.buttonCert.Visibility = Visibility.Visible;
                this.imageModule.Style = (Style)this.FindResource("ModuleChecked");
            } else if(tmpStatus!="<NULL>"){
                completed = "In Progress";
            } 

            this.labelCompleted.Content = completed;
            this.labelDuration.Content = currentModule.Duration.ToString()+" Minutes";
            this.labelTimeSpent.Content = currentModule.TimeSpent.ToString() + " Minutes";

            this.buttonLaunch.IsEnabled = true;
            // This runs after the PresenterEnabled branch, so it overrides it. For example,
            // ContentStatus 0 with ContentLicenseStatus 4 keeps Launch enabled, but a license
            // status of 3 disables Launch and hides the presenter button.
            if (currentModule.ContentStatus > 0 || (int)currentModule.ContentLicenseStatus<4) {
                this.buttonLaunch.IsEnabled = false;
                this.buttonPresenter.Visibility = Visibility.Collapsed;
            } 
            
            this.buttonCert.IsEnabled = true;
        }

     




        private void buttonLaunch_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
