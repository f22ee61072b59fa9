// Stand-in for Xamarin.CommunityToolkit's views: Expander (shows its Content only while expanded;
// a tap on the Header toggles it) and StateLayout (shows the StateView whose key is the current state).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// No expand or collapse animation plays here: the content is added or removed at once, and the
    /// two animation lengths are only held. The toolkit's Expander animates the change.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).SetHeader((View)o, (View)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Update((View)o));
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Update(null));
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).Update(null));
        public static readonly BindableProperty ExpandAnimationLengthProperty = BindableProperty.Create(nameof(ExpandAnimationLength), typeof(uint), typeof(Expander), 250u);
        public static readonly BindableProperty CollapseAnimationLengthProperty = BindableProperty.Create(nameof(CollapseAnimationLength), typeof(uint), typeof(Expander), 250u);
        public static readonly BindableProperty ForceUpdateSizeCommandProperty = BindableProperty.Create(nameof(ForceUpdateSizeCommand), typeof(ICommand), typeof(Expander),
            null, BindingMode.OneWayToSource, defaultValueCreator: b => new Command(((Expander)b).ForceUpdateSize));

        private readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public uint ExpandAnimationLength { get => (uint)GetValue(ExpandAnimationLengthProperty); set => SetValue(ExpandAnimationLengthProperty, value); }
        public uint CollapseAnimationLength { get => (uint)GetValue(CollapseAnimationLengthProperty); set => SetValue(CollapseAnimationLengthProperty, value); }
        public ICommand ForceUpdateSizeCommand { get => (ICommand)GetValue(ForceUpdateSizeCommandProperty); set => SetValue(ForceUpdateSizeCommandProperty, value); }

        public void ForceUpdateSize() => InvalidateLayout();

        private void SetHeader(View old, View now)
        {
            if (old != null)
            {
                old.GestureRecognizers.Remove(headerTap);
                Children.Remove(old);
            }
            if (now != null)
            {
                now.GestureRecognizers.Add(headerTap);
                Children.Insert(0, now);
            }
        }

        // The content is a child only while expanded; a template becomes content on first expand.
        private void Update(View oldContent)
        {
            if (oldContent != null)
                Children.Remove(oldContent);
            if (IsExpanded && Content == null && ContentTemplate != null)
            {
                Content = (View)ContentTemplate.CreateContent();
                return;
            }
            var content = Content;
            if (content == null)
                return;
            if (IsExpanded && !Children.Contains(content))
                Children.Add(content);
            else if (!IsExpanded)
                Children.Remove(content);
        }
    }

    public enum LayoutState { None, Loading, Saving, Success, Error, Empty, Custom }

    public class StateView : ContentView
    {
        public static readonly BindableProperty StateKeyProperty = BindableProperty.Create(nameof(StateKey), typeof(LayoutState), typeof(StateView), LayoutState.None);
        public LayoutState StateKey { get => (LayoutState)GetValue(StateKeyProperty); set => SetValue(StateKeyProperty, value); }
    }

    /// <summary>Attached to a layout (or used as one): while CurrentState has a StateView, the layout
    /// shows that view in place of its own children; the children come back otherwise.</summary>
    public class StateLayout : StackLayout
    {
        public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached("CurrentState", typeof(LayoutState), typeof(StateLayout), LayoutState.None,
            propertyChanged: (b, o, n) => Apply(b));
        public static readonly BindableProperty AnimateStateChangesProperty = BindableProperty.CreateAttached("AnimateStateChanges", typeof(bool), typeof(StateLayout), true);
        public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached("StateViews", typeof(IList<StateView>), typeof(StateLayout), null,
            defaultValueCreator: b =>
            {
                var views = new ObservableCollection<StateView>();
                views.CollectionChanged += (s, e) => Apply(b);
                return views;
            });

        private static readonly ConditionalWeakTable<BindableObject, List<View>> ownChildren = new ConditionalWeakTable<BindableObject, List<View>>();

        public LayoutState CurrentState { get => GetCurrentState(this); set => SetCurrentState(this, value); }
        public bool AnimateStateChanges { get => GetAnimateStateChanges(this); set => SetAnimateStateChanges(this, value); }
        public IList<StateView> StateViews => GetStateViews(this);

        public static LayoutState GetCurrentState(BindableObject b) => (LayoutState)b.GetValue(CurrentStateProperty);
        public static void SetCurrentState(BindableObject b, LayoutState value) => b.SetValue(CurrentStateProperty, value);
        public static bool GetAnimateStateChanges(BindableObject b) => (bool)b.GetValue(AnimateStateChangesProperty);
        public static void SetAnimateStateChanges(BindableObject b, bool value) => b.SetValue(AnimateStateChangesProperty, value);
        public static IList<StateView> GetStateViews(BindableObject b) => (IList<StateView>)b.GetValue(StateViewsProperty);
        public static void SetStateViews(BindableObject b, IList<StateView> value) => b.SetValue(StateViewsProperty, value);

        private static void Apply(BindableObject b)
        {
            if (!(b is Layout<View> layout))
                return;
            var state = GetCurrentState(b);
            // A Custom state here takes the first StateView keyed Custom, with no custom-key match
            // as in the toolkit. AnimateStateChanges is held but never read, so views swap at once
            // with no fade.
            var view = state == LayoutState.None ? null : GetStateViews(b).FirstOrDefault(v => v.StateKey == state);
            if (view == null)
            {
                if (ownChildren.TryGetValue(b, out var own))
                {
                    ownChildren.Remove(b);
                    layout.Children.Clear();
                    foreach (var child in own)
                        layout.Children.Add(child);
                }
                return;
            }
            if (!ownChildren.TryGetValue(b, out _))
                ownChildren.Add(b, layout.Children.ToList());
            if (layout.Children.Count == 1 && layout.Children[0] == view)
                return;
            layout.Children.Clear();
            layout.Children.Add(view);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>Lets a converter be written inline as a markup extension: Converter={ns:SomeConverter}.</summary>
    public abstract class ValueConverterExtension : BindableObject, IMarkupExtension<IValueConverter>
    {
        public IValueConverter ProvideValue(System.IServiceProvider serviceProvider) => (IValueConverter)this;
        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider) => this;
    }
}
