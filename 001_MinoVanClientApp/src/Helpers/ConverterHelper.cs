using System;
using System.Globalization;

namespace MinoVan.Client.App.Helpers
{
    /// <summary>
    /// Converter parameters take the form "compareValue?whenTrue:whenFalse", e.g. "True?False:True".
    /// Without a "?" the whole parameter is the compare value and the bool itself is the result.
    /// </summary>
    public static class ConverterHelper
    {
        public static object ResultWithParameterValue(Func<string, bool> predicate, Type targetType, object parameter, CultureInfo culture)
        {
            var param = parameter?.ToString() ?? string.Empty;
            var index = param.IndexOf('?');
            var result = predicate(index < 0 ? param : param.Substring(0, index));
            return Result<bool>(result, i => i, targetType, parameter, culture);
        }

        /// <summary>
        /// Picks the whenTrue or whenFalse part of the parameter and converts it to targetType;
        /// without those parts the selector's value is returned.
        /// </summary>
        public static object Result<T>(bool result, Func<bool, T> selector, Type targetType, object parameter, CultureInfo culture = null)
        {
            var param = parameter?.ToString() ?? string.Empty;
            var index = param.IndexOf('?');
            if (index < 0)
                return selector(result);

            var values = param.Substring(index + 1).Split(new[] { ':' }, 2);
            var value = result ? values[0] : (values.Length > 1 ? values[1] : string.Empty);
            var type = targetType == null ? null : Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type == null || !typeof(IConvertible).IsAssignableFrom(type))
                return value;
            return System.Convert.ChangeType(value, type, culture ?? CultureInfo.InvariantCulture);
        }
    }
}
