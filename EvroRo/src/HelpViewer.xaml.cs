using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace EvroRo
{
  /// <summary>
  /// Interaction logic for HelpViewer.xaml
  /// </summary>
  
  /**********************************************
   * class HelpViewer
   * 
   * This viewer is used to display content on the right-hand portion of the viewer window.
   * This viewer is an HTML browser, which will navigate to a url defined in the app.config file.
   * 
   * This viewer loads the help contents into an HTML browser control.
   */
  
  public partial class HelpViewer : UserControl
  {
    private System.Windows.Controls.WebBrowser webBrowserHelp;
    private ScriptingObjectEX soexHelp;

    public HelpViewer()
    {
      InitializeComponent();
      initialize();
    }

    /// <summary>
    /// This method reloads the help content and resizes the viewer so that the
    /// help content fills the entire viewer (emulates the old behavior).
    /// </summary>
    public void ReloadHelp()
    {
      // Restores the 300-high link row and hides the browser until the loaded page calls the
      // handshake again.
      gridCatalog.RowDefinitions[0].Height = new GridLength(300.0);
      webBrowserHelp.IsEnabled = false;
      webBrowserHelp.Visibility = Visibility.Collapsed;

      LoadHelp();
    }

    /// <summary>
    /// This method navigates to the URL defined in the app.config file.
    /// </summary>
    private void LoadHelp()
    {
      // The "galtalio_help" key must exist in appSettings; when it is absent, ToString() on the
      // null value throws.
      webBrowserHelp.Navigate(new Uri(System.Configuration.ConfigurationSettings.AppSettings["galtalio_help"].ToString()));
    }

    private void initialize()
    {
      webBrowserHelp = WebFactory.Instance.NewWpfWebBrowser();
      webBrowserHelp.Margin = new Thickness(10, 11, 10, 10);
      webBrowserHelp.VerticalAlignment = VerticalAlignment.Stretch;
      gridCatalog.Children.Add(webBrowserHelp);
      // Row 1 sits below the link row, which has a height of 300.
      Grid.SetRow(webBrowserHelp, 1);
      webBrowserHelp.IsEnabled = false;
      webBrowserHelp.Visibility = Visibility.Collapsed;

      soexHelp = new ScriptingObjectEX();
      soexHelp.CatalogHandshake += new ScriptingObjectEX.CatalogHandshakeEvent(soexHelp_CatalogHandshake);
      // This exposes soexHelp to page script, which is how the page signals the handshake.
      webBrowserHelp.ObjectForScripting = soexHelp;

      this.Loaded += new RoutedEventHandler(HelpViewer_Loaded);
    }

    void HelpViewer_Loaded(object sender, RoutedEventArgs e)
    {
    }

    //
    // This method allows the help content to notify us that the help tip heading 
    // is hidden.
    //
    string soexHelp_CatalogHandshake(string xml)
    {
      string rXml = "<ctv></ctv>";

      webBrowserHelp.Visibility = Visibility.Visible;
      gridCatalog.RowDefinitions[0].Height = new GridLength(0.0);
      webBrowserHelp.IsEnabled = true;

      return rXml;
    }

    private void runOnlineHelp_MouseUp(object sender, MouseButtonEventArgs e)
    {
      LoadHelp();
    }

    private void runOfflineHelp_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // The offline help is resolved relative to WebFactory's URL.
      webBrowserHelp.Navigate(new Uri(WebFactory.Instance.URL + "/help/help.html"));
    }
  }
}
