// Stand-in for Xamarin.CommunityToolkit's effects, converters and EventToCommandBehavior.
// The effects are visual only (the phone's native renderers draw them): they hold their settings.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class RemoveBorderEffect : RoutingEffect
    {
        public RemoveBorderEffect() : base("XamarinCommunityToolkit.RemoveBorderEffect") { }
    }

    public static class TouchEffect
    {
        public static readonly BindableProperty AnimationDurationProperty = BindableProperty.CreateAttached("AnimationDuration", typeof(int), typeof(TouchEffect), 0);
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.CreateAttached("AnimationEasing", typeof(Easing), typeof(TouchEffect), null);
        public static readonly BindableProperty PressedOpacityProperty = BindableProperty.CreateAttached("PressedOpacity", typeof(double), typeof(TouchEffect), 1.0);
        public static readonly BindableProperty PressedScaleProperty = BindableProperty.CreateAttached("PressedScale", typeof(double), typeof(TouchEffect), 1.0);

        public static int GetAnimationDuration(BindableObject b) => (int)b.GetValue(AnimationDurationProperty);
        public static void SetAnimationDuration(BindableObject b, int value) => b.SetValue(AnimationDurationProperty, value);
        public static Easing GetAnimationEasing(BindableObject b) => (Easing)b.GetValue(AnimationEasingProperty);
        public static void SetAnimationEasing(BindableObject b, Easing value) => b.SetValue(AnimationEasingProperty, value);
        public static double GetPressedOpacity(BindableObject b) => (double)b.GetValue(PressedOpacityProperty);
        public static void SetPressedOpacity(BindableObject b, double value) => b.SetValue(PressedOpacityProperty, value);
        public static double GetPressedScale(BindableObject b) => (double)b.GetValue(PressedScaleProperty);
        public static void SetPressedScale(BindableObject b, double value) => b.SetValue(PressedScaleProperty, value);
    }

    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), -1.0);

        public static Color GetColor(BindableObject b) => (Color)b.GetValue(ColorProperty);
        public static void SetColor(BindableObject b, Color value) => b.SetValue(ColorProperty, value);
        public static double GetOpacity(BindableObject b) => (double)b.GetValue(OpacityProperty);
        public static void SetOpacity(BindableObject b, double value) => b.SetValue(OpacityProperty, value);
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : ValueConverterExtension, IValueConverter
    {
        /// <summary>
        /// A value that is not a bool, null included, converts to true here, while the toolkit's
        /// InvertedBoolConverter throws an ArgumentException for it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }

    public class IsNotNullOrEmptyConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string s ? !string.IsNullOrWhiteSpace(s) : value != null;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>Runs Command (with CommandParameter, else the event's argument) when the attached
    /// element raises the event named EventName. Its BindingContext follows the element's.</summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        private EventInfo eventInfo;
        private Delegate handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            // EventName is read only once, on attach, so setting it later leaves the handler on
            // the old event; the toolkit's behavior registers the event again when EventName
            // changes.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"No event {EventName} on {bindable.GetType().Name}");
            var argType = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
            handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).MakeGenericMethod(argType).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        private void OnEvent<T>(object sender, T eventArgs)
        {
            // No EventArgsConverter step happens here, so the command gets the raw event argument
            // when CommandParameter is null; the toolkit's behavior first passes the argument
            // through its EventArgsConverter when one is set.
            var parameter = CommandParameter ?? eventArgs;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}
