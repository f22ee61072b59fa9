// Stand-in for Xamarin.Forms.Skeleton: while IsBusy, a view shows its skeleton BackgroundColor and,
// as a parent, hides its children's content (opacity 0); both are restored when it clears. The
// pulse animation itself is not played here.
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Skeleton
{
    public enum AnimationTypes { None, Beat, Fade, HorizontalShake, VerticalShake }

    public class BaseAnimation
    {
        public AnimationTypes Type { get; set; }
    }

    [ContentProperty(nameof(Source))]
    public class DefaultAnimationExtension : IMarkupExtension<BaseAnimation>
    {
        public AnimationTypes Source { get; set; } = AnimationTypes.Fade;
        public BaseAnimation ProvideValue(System.IServiceProvider serviceProvider) => new BaseAnimation { Type = Source };
        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public static class Skeleton
    {
        public static readonly BindableProperty IsParentProperty = BindableProperty.CreateAttached("IsParent", typeof(bool), typeof(Skeleton), false);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.CreateAttached("IsBusy", typeof(bool), typeof(Skeleton), false,
            propertyChanged: (b, o, n) => SetBusyState((VisualElement)b, (bool)n));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Skeleton), Color.Default);
        public static readonly BindableProperty AnimationProperty = BindableProperty.CreateAttached("Animation", typeof(BaseAnimation), typeof(Skeleton), null);

        public static bool GetIsParent(BindableObject b) => (bool)b.GetValue(IsParentProperty);
        public static void SetIsParent(BindableObject b, bool value) => b.SetValue(IsParentProperty, value);
        public static bool GetIsBusy(BindableObject b) => (bool)b.GetValue(IsBusyProperty);
        public static void SetIsBusy(BindableObject b, bool value) => b.SetValue(IsBusyProperty, value);
        public static Color GetBackgroundColor(BindableObject b) => (Color)b.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(BindableObject b, Color value) => b.SetValue(BackgroundColorProperty, value);
        public static BaseAnimation GetAnimation(BindableObject b) => (BaseAnimation)b.GetValue(AnimationProperty);
        public static void SetAnimation(BindableObject b, BaseAnimation value) => b.SetValue(AnimationProperty, value);

        private class Saved { public Color Background; }
        private static readonly ConditionalWeakTable<VisualElement, Saved> saved = new ConditionalWeakTable<VisualElement, Saved>();

        private static void SetBusyState(VisualElement view, bool busy)
        {
            if (busy)
            {
                saved.Remove(view);
                saved.Add(view, new Saved { Background = view.BackgroundColor });
                if (GetBackgroundColor(view) != Color.Default)
                    view.BackgroundColor = GetBackgroundColor(view);
            }
            else if (saved.TryGetValue(view, out var s))
            {
                view.BackgroundColor = s.Background;
                saved.Remove(view);
            }
            if (GetIsParent(view) && view is Layout<View> layout)
                foreach (var child in layout.Children)
                    child.Opacity = busy ? 0 : 1;
        }
    }
}
