/*
 * Binding converter that returns the bound number minus the converter parameter, for example a
 * width of 300 with parameter "20" gives 280.
 */
using System;
using System.Windows.Data;

namespace EvroRo.Utils
{
    [ValueConversion(typeof(double), typeof(double))]
    public class WidthConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            double dKeep = System.Convert.ToDouble(value);
            // A string parameter is parsed with the current culture, and a null parameter converts
            // to 0.
            double dFiddle = System.Convert.ToDouble(parameter); //will convert from string or straight int
            return dKeep - dFiddle;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value comes back unchanged, without the parameter added back.
            return value;
        }

    }
}
