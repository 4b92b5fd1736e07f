/*
 * Integer counterpart of CurrencyConverter: it converts the amount to currency and rounds it to a
 * whole number for display, and it reads typed text back through CurToDol, again as a whole
 * number.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace ZenveNo.conversionExtension
{
    public class CurrencyConverterInt : IValueConverter
    {
        /// <summary>
        /// The logger uses CurrencyConverter's name, so its entries appear under that converter.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetLogger(nameof(CurrencyConverter));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Convert.ToInt32 rounds to the nearest integer and sends ties to even: 2.5 gives
                // 2 and 3.5 gives 4. Any failure shows 0.
                return System.Convert.ToInt32(Conversion.ToCurrency(Conversion.ToDouble(value)));
            }
            catch (Exception e)
            {
                logger.Error(e, "CurrencyConverter Convert error");
                return 0;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // double.Parse uses the thread culture. Text it cannot read is refused as a
                // binding error, and the model keeps its value.
                return System.Convert.ToInt32(Conversion.CurToDol(double.Parse(value.ToString())));
            }
            catch (Exception e)
            {
                return new BindingNotification(e, BindingErrorType.Error);
            }
        }
    }
}
