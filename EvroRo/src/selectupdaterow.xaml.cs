/*
 * Displays one update component's name and version in a row. The constructor only stores the
 * component and its dependencies, and the text is filled in by Initialize, so callers must call
 * Initialize after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galtalio.Services.Update.Shared;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for SelectUpdateRow.xaml
    /// </summary>
    public partial class SelectUpdateRow : UserControl, IDisposable
    {
        public UpdateComponent Component { get; set; }

        public ComponentDependencies ComponentDependencies { get; set; }

        public SelectUpdateRow(UpdateComponent component, ComponentDependencies componentDependencies)
        {
            Component = component;

            ComponentDependencies = componentDependencies;

            InitializeComponent();
        }

        public void Initialize()
        {
            updateSelf();
        }

        /// <summary>
        /// Reads Component directly, so a null component makes it throw.
        /// </summary>
        void updateSelf()
        {
            textBlockName.Text = Component.Name;

            textBlockVersion.Text = Component.Version;
        }

        public void Dispose()
        {
          
        }

    }
}
