using System;
using System.Globalization;
using Xamarin.Forms;

namespace lk.Converters
{
    /// <summary>The name takes both rows (2) when there is no subject line, else one.</summary>
    public class NameSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? 2 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
