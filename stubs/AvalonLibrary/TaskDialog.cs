// Stand-in for Avalon.Windows.Controls.TaskDialog: an inline headered panel, and static Show
// methods that hand on to the WPF MessageBox, with only the members EvroRo uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Avalon.Windows.Controls
{
    [Flags]
    public enum TaskDialogButtons
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
        OkCancel = Ok | Cancel,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel
    }

    public enum TaskDialogIcon
    {
        None,
        Information,
        Warning,
        Error,
        SecurityQuestion
    }

    public class TaskDialogResult
    {
        public TaskDialogResult(TaskDialogButtons standardButton)
        {
            StandardButton = standardButton;
        }

        public TaskDialogButtons StandardButton { get; private set; }
    }

    public class TaskDialog : HeaderedContentControl
    {
        public string Title { get; set; }
        public TaskDialogButtons StandardButtons { get; set; }
        public bool AllowDialogCancellation { get; set; }
        public DependencyObject Owner { get; set; }

        public static TaskDialogResult Show(string content)
        {
            return Show(content, null, null, TaskDialogButtons.Ok, TaskDialogIcon.None);
        }

        public static TaskDialogResult Show(string content, string caption)
        {
            return Show(content, null, caption, TaskDialogButtons.Ok, TaskDialogIcon.None);
        }

        public static TaskDialogResult Show(string content, string caption, TaskDialogButtons buttons)
        {
            return Show(content, null, caption, buttons, TaskDialogIcon.None);
        }

        public static TaskDialogResult Show(string content, string instruction, string caption, TaskDialogButtons buttons, TaskDialogIcon icon)
        {
            string text = string.IsNullOrEmpty(instruction) ? content : instruction + "\n\n" + content;
            MessageBoxResult result = MessageBox.Show(text, caption ?? string.Empty, ToButton(buttons), ToImage(icon));
            switch (result)
            {
                case MessageBoxResult.OK: return new TaskDialogResult(TaskDialogButtons.Ok);
                case MessageBoxResult.Cancel: return new TaskDialogResult(TaskDialogButtons.Cancel);
                case MessageBoxResult.Yes: return new TaskDialogResult(TaskDialogButtons.Yes);
                case MessageBoxResult.No: return new TaskDialogResult(TaskDialogButtons.No);
                default: return new TaskDialogResult(TaskDialogButtons.None);
            }
        }

        /// <summary>
        /// Only OK, OkCancel, YesNo and YesNoCancel map to a MessageBox. Any other combination,
        /// such as Cancel alone, shows a single OK button in this stub. The Avalon TaskDialog shows
        /// the buttons that were asked for.
        /// </summary>
        private static MessageBoxButton ToButton(TaskDialogButtons buttons)
        {
            switch (buttons)
            {
                case TaskDialogButtons.OkCancel: return MessageBoxButton.OKCancel;
                case TaskDialogButtons.YesNo: return MessageBoxButton.YesNo;
                case TaskDialogButtons.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(TaskDialogIcon icon)
        {
            switch (icon)
            {
                case TaskDialogIcon.Information: return MessageBoxImage.Information;
                case TaskDialogIcon.Warning: return MessageBoxImage.Warning;
                case TaskDialogIcon.Error: return MessageBoxImage.Error;
                case TaskDialogIcon.SecurityQuestion: return MessageBoxImage.Question;
                default: return MessageBoxImage.None;
            }
        }
    }
}
