// Stand-in for PanCardView's CarouselView: shows the item at SelectedIndex of ItemsSource (lk's
// items are the Views themselves). An index out of range shows nothing and does not throw. There
// is no pan here: the app moves between cards by setting SelectedIndex.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CardsView),
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).ShowSelected());
        /// <summary>
        /// IsCyclical and IsPanInteractionEnabled are only stored in this stub. PanCardView uses
        /// them to wrap from the last card to the first and to allow swiping.
        /// </summary>
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);
        public static readonly BindableProperty IsPanInteractionEnabledProperty = BindableProperty.Create(nameof(IsPanInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }
        public bool IsPanInteractionEnabled { get => (bool)GetValue(IsPanInteractionEnabledProperty); set => SetValue(IsPanInteractionEnabledProperty, value); }

        private void OnItemsSourceChanged(IList old, IList now)
        {
            if (old is INotifyCollectionChanged o)
                o.CollectionChanged -= OnItemsChanged;
            if (now is INotifyCollectionChanged n)
                n.CollectionChanged += OnItemsChanged;
            ShowSelected();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowSelected();

        private void ShowSelected()
        {
            var items = ItemsSource;
            var index = SelectedIndex;
            // This stub has no ItemTemplate, so an item that is not a View shows nothing.
            // PanCardView can build each card from its ItemTemplate.
            Content = items != null && index >= 0 && index < items.Count ? items[index] as Xamarin.Forms.View : null;
        }
    }

    public class CoverFlowView : CardsView { }

    public class CarouselView : CoverFlowView { }
}
