/*
 * Displays one component as a row. The constructor only stores the name and version. The text
 * blocks are filled when Initialize is called, and the version gets a "Version: " prefix.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvroRo
{
    /// <summary>
    /// Shows a component's name and version.
    /// </summary>
    public partial class ComponentRow : UserControl, IDisposable
    {
        public string ComponentName { get; set; }
        public string ComponentVersion { get; set; }

        public ComponentRow(string componentName, string componentVersion)
        {
            ComponentName = componentName;
            ComponentVersion = componentVersion;
            InitializeComponent();
        }
        public void Initialize()
        {
            updateSelf();
        }

        public void Dispose()
        {
        }
        private void updateSelf()
        {
            textBlockName.Text = ComponentName;
            // Example: a version of 2.1 reads "Version: 2.1".
            textBlockVersion.Text = "Version: "+ComponentVersion;
         }
    }
}
