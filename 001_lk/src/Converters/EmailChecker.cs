/*
 * A binding converter that yields true only when the bound value is a sequence of PopupViewModel
 * contacts with at least one non-empty Email.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using lk.Models;
using Xamarin.Forms;

namespace lk.Converters
{
    /// <summary>True when any contact of the entry has an e-mail address.</summary>
    public class EmailChecker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, any other value type and an empty list all give false.
            return value is IEnumerable<PopupViewModel> list && list.Any(x => !string.IsNullOrEmpty(x.Email));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotSupportedException();
        }
    }
}
