/*
 * Hosts three report views in tabs: a training record viewer, certificate printing and a training
 * summary report. The constructor builds each view and places it in its tab. Each view is built in
 * its own try block, so one failing view does not stop the others. Dispose detaches each view from
 * its tab before disposing it.
 */
namespace EvroRo
{
  using System;
  using System.Windows.Controls;

  public partial class Reporting : UserControl, System.IDisposable
  {
    TrainingRecordViewer trainingRecView;
    PrintCerts printCerts;
    TrainingSummaryReport trainingRpt;
    public Reporting()
    {
      InitializeComponent();
      // A view whose creation throws leaves its field null, and the matching destroy method checks
      // for that.
      createTrainingRecView();
      createPrintCerts();
      createTrainingRpt();
    }

    private void tabControlReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    #region IDisposable Members

    public void Dispose()
    {
      destroyTrainingRecView();
      destroyPrintCerts();
      destroyTrainingRpt();
    }

    #endregion
    #region training record viewer
    void createTrainingRecView()
    {
      try
      {
        trainingRecView = new EvroRo.TrainingRecordViewer();
        trainingRecView.Margin = new System.Windows.Thickness(10, 10, 10, 10);
        // FillList waits for Loaded, so the list is filled only once the viewer is in the visual
        // tree.
        trainingRecView.Loaded += new System.Windows.RoutedEventHandler(trainingRecView_Loaded);
        tabItemViewRecords.Content = trainingRecView;
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }

    private void trainingRecView_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // WPF raises Loaded again each time the tab's content re-enters the tree, so the list can be
      // filled more than once.
      trainingRecView.FillList();
    }

    void destroyTrainingRecView()
    {
      // The tab is emptied before the view is disposed, so it never shows a disposed view.
      tabItemViewRecords.Content = null;
      if (trainingRecView != null)
        trainingRecView.Dispose();
    }
    #endregion training record viewer
    #region Print Certs
    void createPrintCerts()
    {
      try
      {
        printCerts = new PrintCerts();
        printCerts.Margin = new System.Windows.Thickness(10, 10, 10, 10);
        // Gives the certificate view this control's popUpPrintCert element to use for printing.
        printCerts.PopUpPrintCert = popUpPrintCert;
        tabItemCerts.Content = printCerts;
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }

    void destroyPrintCerts()
    {
      tabItemCerts.Content = null;
      if (printCerts != null)
        printCerts.Dispose();
    }
    #endregion Print Certs
    #region training summary report
    void createTrainingRpt()
    {
      try
      {
        trainingRpt = new TrainingSummaryReport();
        trainingRpt.Margin = new System.Windows.Thickness(10, 10, 10, 10);
        // Tag gives the summary report a reference back to this Reporting control.
        trainingRpt.Tag = this;
        tabItemUserReport.Content = trainingRpt;
      }
      catch (Exception err)
      {
        string msg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        ErrorDetails.Show(msg + "\n" + err);
      }
    }

    void destroyTrainingRpt()
    {
      tabItemUserReport.Content = null;
      if (trainingRpt != null)
        trainingRpt.Dispose();
    }
    #endregion training summary report
  }
}
