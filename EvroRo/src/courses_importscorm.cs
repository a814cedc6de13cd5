/*
 * Creates the SCORM import control, fills the Scorm tab with it, and on teardown detaches and
 * disposes it.
 */
namespace EvroRo
{
    using System;
    using System.Windows;
    using System.Reflection;
    using Galtalio.Desktop.Utils;

    public partial class Courses
    {
        SCORMImporter scormImporter;

        private void createScormImporter()
        {
            try
            {
                scormImporter = new SCORMImporter();
                scormImporter.Margin = new Thickness(10, 10, 10, 10);
                // The importer gets this panel through its Tag.
                scormImporter.Tag = this;
                scormImporter.VerticalAlignment = VerticalAlignment.Stretch;
                this.tabItemScorm.Content = scormImporter;
            }
            catch (Exception ex)
            {
                string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(method, ex);
                ErrorDetails.Show(method + "\n" + ex);
            }
        }

        private void destroyScormImporter()
        {
            // Content is cleared before disposal, so the tab no longer shows the control being
            // disposed.
            this.tabItemScorm.Content = null;
            this.scormImporter.Dispose();
        }
    }
}
