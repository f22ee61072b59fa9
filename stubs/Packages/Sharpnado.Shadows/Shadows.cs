// Stand-in for Sharpnado.Shadows: a ContentView that carries its shade settings and shows its
// Content (shadows are only drawn by the phone's native renderer).
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Shades")]

namespace Sharpnado.Shades
{
    public static class Initializer
    {
        /// <summary>
        /// The body is empty in this stub, whereas Sharpnado's Initialize turns on its logging as
        /// the two flags ask.
        /// </summary>
        public static void Initialize(bool loggerEnable, bool debugLogEnable) { }
    }

    public class Shade : BindableObject
    {
        public Point Offset { get; set; }
        public double Opacity { get; set; } = 0.24;
        public Color Color { get; set; } = Color.Black;
    }

    public class Shadows : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);
        public static readonly BindableProperty ShadesProperty =
            BindableProperty.Create(nameof(Shades), typeof(IEnumerable<Shade>), typeof(Shadows));

        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public IEnumerable<Shade> Shades { get => (IEnumerable<Shade>)GetValue(ShadesProperty); set => SetValue(ShadesProperty, value); }
    }

    /// <summary>{sh:SingleShade Offset='0, 5', Opacity=0.1, Color=Black}: one shade as a list.</summary>
    public class SingleShadeExtension : IMarkupExtension<IEnumerable<Shade>>
    {
        [TypeConverter(typeof(PointTypeConverter))]
        public Point Offset { get; set; }
        public double Opacity { get; set; } = 0.24;
        public Color Color { get; set; } = Color.Black;

        public IEnumerable<Shade> ProvideValue(System.IServiceProvider serviceProvider) =>
            new List<Shade> { new Shade { Offset = Offset, Opacity = Opacity, Color = Color } };

        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
