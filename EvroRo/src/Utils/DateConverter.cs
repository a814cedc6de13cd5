/*
 * Converts a bound DateTime to a short date string for display and parses edited text back into a
 * DateTime for the source.
 */
using System;
using System.Windows.Data;

namespace EvroRo.Utils
{
    [ValueConversion(typeof(System.DateTime), typeof(System.String))]
    public class DateConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a DateTime. ToShortDateString
            // formats with the thread's current culture, not the culture argument.
            DateTime d = (DateTime)value;
            return d.ToShortDateString();
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            String d = value.ToString();
            DateTime newDate;
            // Text that does not parse is returned unchanged rather than as a DateTime.
            if (DateTime.TryParse(d, out newDate))
                return newDate;

            return value;
        }
    }
}
