/*
 * A binding converter that negates a boolean in both directions and, as a markup extension, can be
 * used inline in XAML without a resource entry.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Converters
{
    /// <summary>true ↔ false; usable as {converters:InverseBoolConverter} in XAML.</summary>
    public class InverseBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool, including null, becomes true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each XAML use gets this very instance as its converter.
            return this;
        }
    }
}
