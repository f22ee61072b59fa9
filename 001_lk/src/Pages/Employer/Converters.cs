/*
 * Value converters for the employer request list: one maps a request's status name to the colour
 * of its status bar, and the others map its isView flag to text colour and weight. None of them
 * converts back; each ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lk.Pages.Employer.Converters
{
    /// <summary>Status name of a request → the colour of its status bar.</summary>
    public class RequestStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null here and, like any status not listed,
            // takes the default colour.
            switch (value as string)
            {
                case "На рассмотрении": return Color.FromHex("#094FA3");
                case "Согласован": return Color.FromHex("#2E9E4F");
                case "Отклонен": return Color.FromHex("#E43131");
                case "Возвращен": return Color.FromHex("#F0E68C");
                default: return Color.FromHex("#D1D1D1");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>isView → text colour: a request not yet seen is black, a seen one grey.</summary>
    public class RequestsIsViewToColorConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true matches; false, null or any non-bool value gives black.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? Color.FromHex("#5E6A7A") : Color.Black;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Same conversion under a second name, with no behaviour of its own.
    /// </summary>
    public class RequestsViewToColor : RequestsIsViewToColorConverter { }

    /// <summary>isView → bold for a request not yet seen.</summary>
    public class RequestsViewToBold : IValueConverter
    {
        /// <summary>
        /// As with the colour, only true removes the bold; anything else is bold.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? FontAttributes.None : FontAttributes.Bold;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
