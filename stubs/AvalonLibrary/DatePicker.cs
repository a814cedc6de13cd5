// Stand-in for AC.AvalonControlsLibrary.Controls.DatePicker: a text box of the date with a
// calendar in a Popup template part named "Popup", with only the members EvroRo uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AC.AvalonControlsLibrary.Controls
{
    public delegate void DateSelectedChangedRoutedEventHandler(object sender, DateSelectedChangedRoutedEventArgs e);

    public class DateSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public DateSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, DateTime oldDate, DateTime newDate)
            : base(routedEvent)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime OldDate { get; private set; }
        public DateTime NewDate { get; private set; }
    }

    public class DatePicker : Control
    {
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
            "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<Grid><Grid.ColumnDefinitions><ColumnDefinition /><ColumnDefinition Width='Auto' /></Grid.ColumnDefinitions>" +
            "<TextBox IsReadOnly='True' Text='{Binding CurrentlySelectedDate, RelativeSource={RelativeSource TemplatedParent}, StringFormat=d}' />" +
            "<ToggleButton x:Name='Toggle' Grid.Column='1' Content='...' IsChecked='{Binding IsOpen, ElementName=Popup, Mode=TwoWay}' />" +
            "<Popup x:Name='Popup' StaysOpen='False' PlacementTarget='{Binding ElementName=Toggle}'>" +
            "<Calendar x:Name='Calendar' SelectedDate='{Binding CurrentlySelectedDate, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}' />" +
            "</Popup></Grid></ControlTemplate>";

        private static ControlTemplate defaultTemplate;

        public static readonly DependencyProperty CurrentlySelectedDateProperty =
            DependencyProperty.Register("CurrentlySelectedDate", typeof(DateTime), typeof(DatePicker),
                new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        public static readonly DependencyProperty CurrentlyViewedMonthProperty =
            DependencyProperty.Register("CurrentlyViewedMonth", typeof(int), typeof(DatePicker),
                new PropertyMetadata(DateTime.Today.Month, OnViewedChanged));

        public static readonly DependencyProperty CurrentlyViewedYearProperty =
            DependencyProperty.Register("CurrentlyViewedYear", typeof(int), typeof(DatePicker),
                new PropertyMetadata(DateTime.Today.Year, OnViewedChanged));

        public static readonly RoutedEvent SelectedDateChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble,
                typeof(DateSelectedChangedRoutedEventHandler), typeof(DatePicker));

        public DatePicker()
        {
            if (defaultTemplate == null)
                defaultTemplate = (ControlTemplate)XamlReader.Parse(TemplateXaml);
            Template = defaultTemplate;
        }

        public DateTime CurrentlySelectedDate
        {
            get { return (DateTime)GetValue(CurrentlySelectedDateProperty); }
            set { SetValue(CurrentlySelectedDateProperty, value); }
        }

        public int CurrentlyViewedMonth
        {
            get { return (int)GetValue(CurrentlyViewedMonthProperty); }
            set { SetValue(CurrentlyViewedMonthProperty, value); }
        }

        public int CurrentlyViewedYear
        {
            get { return (int)GetValue(CurrentlyViewedYearProperty); }
            set { SetValue(CurrentlyViewedYearProperty, value); }
        }

        public event DateSelectedChangedRoutedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowViewedMonth();
        }

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DatePicker picker = (DatePicker)d;
            picker.RaiseEvent(new DateSelectedChangedRoutedEventArgs(SelectedDateChangedEvent, (DateTime)e.OldValue, (DateTime)e.NewValue));
        }

        private static void OnViewedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DatePicker)d).ShowViewedMonth();
        }

        private void ShowViewedMonth()
        {
            Calendar calendar = Template == null ? null : Template.FindName("Calendar", this) as Calendar;
            if (calendar != null)
                calendar.DisplayDate = new DateTime(CurrentlyViewedYear, CurrentlyViewedMonth, 1);
        }
    }
}
