/*
 * Shows the online catalog in a web browser created in code, kept disabled and collapsed until the
 * page calls back through the shared scripting object's handshake event. Creation subscribes that
 * handshake and navigates with a small random POST body. The catalog button navigates the same
 * way, and teardown blanks the page, detaches scripting and unsubscribes.
 */
namespace EvroRo
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Configuration;
    using EvroRo.Utils;
    using System.Windows.Media;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Security.Permissions;
    using System.Reflection;
    using Galtalio.Desktop.Utils;
    using System.Security.Cryptography.X509Certificates;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Contexts;
    using System.Diagnostics.CodeAnalysis;


    public partial class Courses
    {
        #region Props

        System.Windows.Controls.WebBrowser webBrowserCatalog;

        public event ScriptingObjectEX.CatalogHandshakeEvent cataloghandshake;

        #endregion

        #region Methods

        private void createWebBrowser()
        {
            try
            {
                // The delegate is kept in a field so the same instance can later be removed from
                // the shared scripting object's event in destroyWebBrowser.
                cataloghandshake = new ScriptingObjectEX.CatalogHandshakeEvent(ui_webBrowserCatalogHandshake);
                WebFactory.Instance.ScriptingObject.CatalogHandshake += cataloghandshake;

                this.gridNoCatalog.Visibility = System.Windows.Visibility.Visible;

                webBrowserCatalog = WebFactory.Instance.NewWpfWebBrowser();

                webBrowserCatalog.Margin = new Thickness(10, 11, 10, 10);
                webBrowserCatalog.VerticalAlignment = VerticalAlignment.Stretch;
                this.gridCatalog.Children.Add(webBrowserCatalog);
                Grid.SetRow(webBrowserCatalog, 1);
                webBrowserCatalog.IsEnabled = false;
                webBrowserCatalog.Visibility = System.Windows.Visibility.Collapsed;

                // The app setting supplies the catalog address; a missing key makes ToString
                // throw, which the catch below logs and shows.
                webBrowserCatalog.Navigate(new Uri(ConfigurationSettings.AppSettings["galtalio_store"].ToString()), "_self", GetPostRandom(), "");
            }
            catch (Exception ex)
            {
                string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(method, ex);
                ErrorDetails.Show(method + "\n" + ex);
            }
        }

        private string ui_webBrowserCatalogHandshake(string xml)
        {
            // Invoke runs these changes synchronously on the control's dispatcher thread, as WPF
            // requires for touching these elements.
            this.Dispatcher.Invoke(new MethodInvoker(
            () =>
            {
                this.webBrowserCatalog.Visibility = System.Windows.Visibility.Visible;
                // Collapsing row 0 to zero height gives the grid over to row 1, where the browser
                // was placed.
                this.gridCatalog.RowDefinitions[0].Height = new GridLength(0);
                this.webBrowserCatalog.IsEnabled = true;
            }));
            // The return value goes back to whoever raised the handshake; it is always empty here.
            return "";
        }

        private void buttonCatalog_Click(object sender, RoutedEventArgs e)
        {
            if (this.webBrowserCatalog != null)
            {
                this.webBrowserCatalog.Navigate(new Uri(ConfigurationSettings.AppSettings["galtalio_store"].ToString()), "_self", GetPostRandom(), "");
            }
        }

        byte[] GetPostRandom()
        {
            // Random.Next excludes its upper bound, so the body is "rand=" plus a number from
            // 10000 to 99998, e.g. "rand=48213" as 10 ASCII bytes.
            return System.Text.Encoding.ASCII.GetBytes("rand=" + new Random().Next(10000, 99999).ToString());
        }

        private void onlineStore_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://shop.example/Products.html");
        }

        private void destroyWebBrowser()
        {
            try
            {
                if (this.webBrowserCatalog != null)
                {
                    this.gridCatalog.Children.Remove(this.webBrowserCatalog);
                    webBrowserCatalog.NavigateToString("<html><body></body></html>");
                    webBrowserCatalog.ObjectForScripting = null;
                    webBrowserCatalog = null;
                }
                // Unsubscribing sits outside the null check, so it runs even when creation failed
                // before the browser existed.
                WebFactory.Instance.ScriptingObject.CatalogHandshake -= cataloghandshake;
            }
            catch (Exception ex)
            {
                string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(method, ex);
                ErrorDetails.Show(method + "\n" + ex);
            }
        }
        #endregion        
    }
}
