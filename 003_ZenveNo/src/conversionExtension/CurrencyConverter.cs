using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace ZenveNo.conversionExtension
{
    public class CurrencyConverter : IValueConverter
    {
        static NLog.Logger logger = NLog.LogManager.GetLogger(nameof(CurrencyConverter));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return Conversion.ToCurrency(Conversion.ToDouble(value)).ToString();
            }
            catch (Exception e)
            {
                logger.Error(e, "CurrencyConverter Convert error");
                // On failure the view shows a fixed error label instead of a number.
                return "Ошибка";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value throws here and ends in the catch.
                return Conversion.CurToDol(Conversion.ToDouble(value.ToString()));
            }
            catch (Exception e)
            {
                logger.Error(e, "CurrencyConverter Convert error");
                // -1 is handed back to the bound source as if it were a real amount.
                return -1;
            }
        }
    }
}
