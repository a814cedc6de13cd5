/*
 * Hosts a WPF WebBrowser inside gridViewer and reports when viewing ends. The browser is created
 * on the first StartViewing call and reused after that. StopViewing sends the browser to
 * Finish.html under WebFactory's URL. When that page finishes loading, the browser is hidden and
 * ViewingComplete is raised. The browser is torn down on unload or reset, and correct-answer
 * messages from the shared scripting object appear as popups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Reflection;
using System.ComponentModel;

namespace EvroRo
{

	public partial class WebViewer : UserControl
	{

		public event ViewingCompleteEvent ViewingComplete;

		public delegate void ViewingCompleteEvent();

		WebBrowser webBrowser;

		LoadCompletedEventHandler loadCompleted;

		public WebViewer()
		{
			InitializeComponent();
			// The handler is kept in a field so destroyWebBrowser can detach this same delegate.
			loadCompleted = new LoadCompletedEventHandler(webBrowser_LoadCompleted);
			// In the designer, WebFactory is not touched, so no scripting subscription is made.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				try
				{
					WebFactory.Instance.ScriptingObject.CorrectAnswer += new ScriptingObjectEX.CorrectAnswerEvent(ScriptingObject_CorrectAnswer);
				}
				catch (Exception ex)
				{
					string errorSubject = this.Name + "." + MethodInfo.GetCurrentMethod().Name;
					Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(errorSubject, ex);
					ErrorDetails.Show(errorSubject + "\n" + ex);
				}
			}
		}

		private void ScriptingObject_CorrectAnswer(string message)
		{
			PopUp.ShowPopUp(message, 1000);
		}

		public void StartViewing(string url, bool scrollable)
		{
			// Only the first call builds and attaches the browser; later calls just show it again
			// and navigate.
			if (webBrowser == null)
			{
				webBrowser = WebFactory.Instance.NewWpfWebBrowser();
				webBrowser.LoadCompleted += loadCompleted;
				gridViewer.Children.Add(webBrowser);
			}
			webBrowser.Visibility = Visibility.Visible;
			webBrowser.Navigate(new Uri(url));
		}

		public void StopViewing(bool dispose)
		{
			if (webBrowser != null)
			{
				webBrowser.Navigate(new Uri(WebFactory.Instance.URL + "/Finish.html"));
				webBrowser.Visibility = Visibility.Collapsed;
				// Kept unless disposing, so the finish page loads and raises ViewingComplete.
				if (dispose)
					destroyWebBrowser();
			}
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
			timer.Enabled = false;
			timer.Dispose();
			destroyWebBrowser();
		}

		private void WebViewer_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// The suffix match ignores case, so a path ending in "/FINISH.HTML" also counts; no
			// other page raises ViewingComplete.
			if (webBrowser.Source.AbsolutePath.ToLower().EndsWith("/Finish.html".ToLower()))
			{
				webBrowser.Visibility = Visibility.Collapsed;
				if (ViewingComplete != null) ViewingComplete();
			}
		}

		private void WebViewerLesson_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				destroyWebBrowser();
			}
			catch (Exception ex)
			{
				string errorSubject = this.Name + "." + MethodInfo.GetCurrentMethod().Name;
				Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(errorSubject, ex);
				ErrorDetails.Show(errorSubject + "\n" + ex);
			}
		}

		private void destroyWebBrowser()
		{
			// The grid is cleared even when no browser exists.
			gridViewer.Children.Clear();
			if (webBrowser != null)
			{
				// The handler is detached first, so the blank-page load and any later load never
				// reach webBrowser_LoadCompleted once the field is null.
				webBrowser.LoadCompleted -= loadCompleted;
				webBrowser.NavigateToString("<html><body></body></html>");
				webBrowser.ObjectForScripting = null;
				webBrowser.Dispose();
				webBrowser = null;
			}
		}

		public void ResetWebBrowser()
		{
			destroyWebBrowser();
		}
	}

}
