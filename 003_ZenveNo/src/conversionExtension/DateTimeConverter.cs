/*
 * Avalonia binding converter that shows a DateTimeOffset as "dd.MM.yyyy HH:mm" in the invariant
 * culture and parses the same pattern back. Both directions log failures and fall back to
 * DateTimeOffset.MinValue, so a bad value never reaches the view or the model as an exception.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace ZenveNo.conversionExtension
{
    public class DateTimeConverter : IValueConverter
    {
        static NLog.Logger logger = NLog.LogManager.GetLogger(nameof(DateTimeConverter));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The cast throws for null or for any other type, including a boxed DateTime. HH
                // is the 24-hour clock, and seconds and the offset are dropped.
                return ((DateTimeOffset)value).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "DateTimeConverter Convert error");
                // The fallback is MinValue in the same pattern, so the cell still shows a
                // well-formed date.
                return DateTimeOffset.MinValue.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Read in the same "dd.MM.yyyy HH:mm" that Convert shows. Null input or other text
                // ends in the catch and yields MinValue instead of a binding error.
                return DateTimeOffset.ParseExact(value.ToString(), "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                logger.Error(e, "DateTimeConverter ConvertBack error");
                return DateTimeOffset.MinValue;
            }
            
        }
    }
}
