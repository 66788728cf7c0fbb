/*
 * Equality checks for bindings. The single-value Convert hands a case-insensitive text comparison
 * against the converter parameter to ConverterHelper. The array overload checks whether all values
 * match, either a fixed text taken from the parameter or the first value. Both back-conversions
 * throw.
 */
using System;
using System.Globalization;
using System.Linq;
using MinoVan.Client.App.Helpers;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    public sealed class IsEqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value.ToString() runs inside the predicate, so a null value throws once
            // ConverterHelper invokes it; the comparison uses the current culture and ignores
            // case.
            return ConverterHelper.ResultWithParameterValue(p => 
                                                            string.Equals(value.ToString(), p, StringComparison.CurrentCultureIgnoreCase), 
                                                            targetType, 
                                                            parameter, 
                                                            default);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter throws here.
            var param = parameter.ToString();

            var result = false;

            // A parameter such as "Open?Closed" compares every value with the text before the
            // first '?', here "Open"; null items never match, and an empty array gives true.
            if (param.Contains("?"))
            {
                var compareValue = param.Substring(0, param.IndexOf("?", StringComparison.Ordinal));
                result = values.All(i => i?.ToString() == compareValue);
            }
            else
            {
                // Without '?', values from index 1 on must equal values[0] as ordinal,
                // case-sensitive text; an empty or one-item array gives true.
                result = values.Skip(1).All(i => i?.ToString() == values[0]?.ToString());
            }

            return ConverterHelper.Result<bool?>(result, i => i, targetType, parameter);
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
