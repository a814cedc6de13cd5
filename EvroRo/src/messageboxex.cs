/*
 * Offers MessageBox-style Show overloads that display a TaskDialog instead and translate the
 * arguments and the result between the two APIs' enums. Callers such as the lesson plan can
 * therefore keep using MessageBoxButton, MessageBoxImage and MessageBoxResult. Private mapping
 * methods do all the conversion, and each Show call passes its text through and converts the
 * pressed button back.
 */
using System.Windows;
using System.Windows.Controls;
using Galtalio.Desktop.Utils;
using Avalon.Windows.Controls;

namespace EvroRo
{
    public class MessageBoxEX
    {
        private static MessageBoxResult TDtoMBResult(TaskDialogResult resultTD)
        {
            // Only OK, Cancel, Yes and No have counterparts; any other standard button comes back
            // as None.
            switch (resultTD.StandardButton)
            {
                case TaskDialogButtons.Ok:
                    return MessageBoxResult.OK;
                case TaskDialogButtons.Cancel:
                    return MessageBoxResult.Cancel;
                case TaskDialogButtons.Yes:
                    return MessageBoxResult.Yes;
                case TaskDialogButtons.No:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.None;
            }
        }

        private static TaskDialogButtons MBtoTDButtons(MessageBoxButton buttonMB)
        {
            // Unknown values fall back to a single OK button.
            switch (buttonMB)
            {
                case MessageBoxButton.OK:
                    return TaskDialogButtons.Ok;
                case MessageBoxButton.OKCancel:
                    return TaskDialogButtons.OkCancel;
                case MessageBoxButton.YesNo:
                    return TaskDialogButtons.YesNo;
                case MessageBoxButton.YesNoCancel:
                    return TaskDialogButtons.YesNoCancel;
                default:
                    return TaskDialogButtons.Ok;
            }
        }

        private static TaskDialogIcon MBtoTDIcon(MessageBoxImage imageMB)
        {
            // Information, Warning and Error share the values of Asterisk, Exclamation and Hand in
            // MessageBoxImage, so they map through these cases too. Question is shown with the
            // security question icon.
            switch (imageMB)
            {
                case MessageBoxImage.Asterisk:
                    return TaskDialogIcon.Information;
                case MessageBoxImage.Exclamation:
                    return TaskDialogIcon.Warning;
                case MessageBoxImage.Question:
                    return TaskDialogIcon.SecurityQuestion;
                case MessageBoxImage.Hand:
                    return TaskDialogIcon.Error;
                default:
                    return TaskDialogIcon.None;
            }
        }
        
        // *********************************************************************
        /* 
        *  Show methods
        */
        public static MessageBoxResult Show(string messageBoxText)
        {
            return TDtoMBResult(TaskDialog.Show(messageBoxText));
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return TDtoMBResult(TaskDialog.Show(messageBoxText, caption));
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return TDtoMBResult(TaskDialog.Show(messageBoxText, caption, MBtoTDButtons(button)));
        }
        
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Named arguments pass a null instruction, so the caption lands in its own parameter,
            // and the icon is converted as well.
            return TDtoMBResult(TaskDialog.Show(messageBoxText, instruction: null, caption: caption, buttons: MBtoTDButtons(button), icon: MBtoTDIcon(icon)));
        }
    }
}
