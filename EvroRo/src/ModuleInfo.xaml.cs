/*
 * Shows one shared info panel with text, a caption and an optional image inside a Popup supplied
 * by the caller. Show sizes the panel to the UIElement in the popup's Tag and calls SetPopup.
 * SetPopup hooks the popup's events, places the panel in the popup's Grid and opens it. Opening
 * blurs the Tag element and plays an expand-in animation. OK plays expand-out, whose completion
 * closes the popup; closing then disposes the blur, empties the Grid and unhooks the handlers.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using EvroRo.Utils;
using System.Windows.Controls.Primitives;

namespace EvroRo
{
	/// <summary>
	/// Interaction logic for ModuleInfo.xaml
	/// </summary>
	public partial class ModuleInfo : UserControl
	{
		Popup parentPopup;
		BlurThis blurLessonPlan;
		Grid parentPopupGrid;

		/// <summary>
		/// Every Show call reuses this one instance, so a value left unset, such as the image when
		/// null is passed, carries over from the previous call.
		/// </summary>
		static ModuleInfo info;

		public string InfoText
		{
			set { this.textBlockModule.Text = value; }
		}
		public string InfoCaption
		{
			set { this.textBlockHeader.Text = value; }
		}
		public ImageSource InfoImage
		{
			set { this.imageModule.Source = value; }
		}

		
		public ModuleInfo()
		{
			this.InitializeComponent();
			// Insert code required on object creation below this point.

			popupOpen = new EventHandler(parentPopup_Opened);
			popupClose = new EventHandler(parentPopup_Closed);
			animationExpandIn = AnimationHelper.CreateExpandIn();
			animationExpandOut = AnimationHelper.CreateExpandOut();
			// The popup closes only after the expand-out animation finishes, so the panel animates
			// away before it disappears.
			animationExpandOut.Completed +=new EventHandler(animationExpandOut_Completed);
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			this.animationExpandOut.Begin(this.borderOuter);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Requires the popup's Child to be a Grid. Any previous content is removed before this
		/// control is added, and the popup then opens without its built-in animation.
		/// </summary>
		public void SetPopup( Popup parent )
		{
			this.parentPopup = parent;
			parentPopup.Opened += popupOpen;
			parentPopup.Closed += popupClose;
			parentPopupGrid = (Grid)parentPopup.Child;
			parentPopupGrid.Children.Clear();
			parentPopupGrid.Children.Add(this);
			parentPopup.PopupAnimation = PopupAnimation.None;
			parentPopup.IsOpen = true;
		}

		#region Popup event handlers
		private void  parentPopup_Opened(object sender, EventArgs e)
		{
			UIElement blurElement = (UIElement)this.parentPopup.Tag;
			if (this.blurLessonPlan == null)
			{
				// Create a BlurThis instance. Specify how long to animate for.
				blurLessonPlan = new BlurThis(blurElement, 500.0);
				
			}
			animationExpandIn.Begin(this.borderOuter);
		}

		private void animationExpandOut_Completed(object sender, EventArgs e)
		{
			parentPopup.IsOpen = false;
		}

		private void parentPopup_Closed(object sender, EventArgs e)
		{
			if (blurLessonPlan != null)
			{
				this.blurLessonPlan.Dispose();
			}
			blurLessonPlan = null;

			parentPopupGrid.Children.Clear();
			// Unhooking here keeps the next SetPopup call from adding a second handler to the same
			// popup.
			parentPopup.Opened -= popupOpen;
			parentPopup.Closed -= popupClose;

		}
		#endregion

		Storyboard animationExpandIn;
		Storyboard animationExpandOut;
		EventHandler popupOpen;
		EventHandler popupClose;


		#region Static methods
		public static void Show(string text, string caption, ImageSource image, Popup container)
		{
			if (info == null)
			{
				info = new ModuleInfo();
			}

			info.InfoText = text;
			info.InfoCaption = caption;

			if (image != null)
			{
				info.InfoImage = image;
			}

			UIElement backgroundElement = (UIElement)container.Tag;

			info.Width = backgroundElement.RenderSize.Width;
			info.Height = backgroundElement.RenderSize.Height;

			info.SetPopup(container);
		}

		public static void Show(string text, string caption, byte[] image, Popup container)
		{
			BitmapImage bmp = null;

			using (MemoryStream mst = new MemoryStream(image))
			{
				bmp = new BitmapImage();
				bmp.BeginInit();
				// OnLoad decodes the whole image during EndInit, which lets the stream be closed
				// right after.
				bmp.CacheOption = BitmapCacheOption.OnLoad;
				bmp.UriSource = null;
				bmp.StreamSource = mst;
				bmp.EndInit();
				mst.Close();
			}
			
			ModuleInfo.Show(text, caption, bmp, container);
		}
		#endregion
	}
}
