/*
 * Implements a collapsible section. Tapping the header flips IsExpanded, and Toggle then updates
 * the "+"/"-" text, the arrow image name and embedded image, and shows the body with a fade-in.
 * The body is built from BodyContentTemplate whenever that property changes, and it is placed
 * inside BodyContentView. The control binds its own XAML to itself, so ExpandIcon, ExpandIconText
 * and ExpandIconSrc raise change notifications by hand. Init must run after InitializeComponent
 * because it reaches BodyContentView.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Employer.MyView 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpanderView : ContentView
    {
        /// <summary>
        /// Two-way, so a bound source sees the new state after a header tap.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.CreateAttached(nameof(IsExpanded),
           typeof(bool), typeof(ExpanderView),
           false, BindingMode.TwoWay);

        public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached(nameof(Title),
            typeof(string), typeof(ExpanderView),
            string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty Number_TitleProperty = BindableProperty.CreateAttached(nameof(Number_Title),
            typeof(string), typeof(ExpanderView),
            string.Empty, BindingMode.OneWay);

        private const string ArrowDown = "arrowhead_down.png";
        private const string ArrowUp = "arrowhead_up.png";

        private const string ArrowDownText = "+";
        private const string ArrowUpText = "-";


        public static readonly BindableProperty BodyContentTemplateProperty = BindableProperty.CreateAttached(nameof(BodyContentTemplate),
            typeof(DataTemplate), typeof(ExpanderView),
            null, BindingMode.TwoWay, propertyChanged: ContentBodyTemplatePropertyChanged);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize),
            typeof(int), typeof(ExpanderView),
            14, BindingMode.OneWay,null,null,null,null,null);

       
        private string _expandIcon;
        private string _expandIconText;
        private ImageSource _expandIconSrc;
        

        public bool IsExpanded
        {
            get => (bool)this.GetValue(IsExpandedProperty);
            set
            {
                // The equality check stops endless recursion. Toggle assigns IsExpanded again, and
                // that second assignment carries the value already stored, so it returns without
                // calling Toggle once more.
                if (value != (bool)this.GetValue(IsExpandedProperty))
                {
                    this.SetValue(IsExpandedProperty, value);
                    Toggle(value);
                }
            }
        }

        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            set
            {
                this.SetValue(TitleProperty, value);

            }
        }

        public string Number_Title
        {
            get => (string)this.GetValue(Number_TitleProperty);
            set
            {
                this.SetValue(Number_TitleProperty, value);

            }
        }

        public DataTemplate BodyContentTemplate
        {
            get => (DataTemplate)this.GetValue(BodyContentTemplateProperty);
            set
            {
                this.SetValue(BodyContentTemplateProperty, value);
            }
        }

        public int FontSize
        {
            get => (int)this.GetValue(FontSizeProperty);
            set
            {
                this.SetValue(FontSizeProperty, value);
            }
        }



        public string ExpandIcon
        {
            get
            {
                return _expandIcon;
            }
            set
            {
                _expandIcon = value;
                OnPropertyChanged(nameof(ExpandIcon));
                try
                {
                    // The resource name follows IsExpanded, not the assigned value. Toggle updates
                    // IsExpanded before setting ExpandIcon, so the two agree there. Any load
                    // failure is ignored and the previous image source stays.
                    ExpandIconSrc = ImageSource.FromResource("lk.Pages.Employer.Images." + (IsExpanded ? ArrowUp : ArrowDown));

                }
                catch (Exception)
                {

                }
            }
        }

        public string ExpandIconText
        {
            get
            {
                return _expandIconText;
            }
            set
            {
                _expandIconText = value;
                OnPropertyChanged(nameof(ExpandIconText));
            }
        }

        public ImageSource ExpandIconSrc
        {
            get
            {
                return _expandIconSrc;
            }
            set
            {
                _expandIconSrc = value;
                OnPropertyChanged(nameof(ExpandIconSrc));
            }
        }

        public ContentView BodyContent
        {
            get
            {
                return BodyContentView;
            }
        }

        public ExpanderView()
        {
            InitializeComponent();
            Init();
           
            // Setting the context to the control itself lets the XAML bind to Title, FontSize and
            // the icon properties directly. The values set in Init are read when the bindings
            // attach.
            BindingContext = this;
        }

        private void Init()
        {
            ExpandIcon = ArrowDown;
            ExpandIconText = ArrowDownText;
            // Starts collapsed to match the IsExpanded default of false.
            BodyContentView.IsVisible = false;
            
        }

        static void ContentBodyTemplatePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var expander = (ExpanderView)bindable;
            // The template is instantiated anew on every change, and a null template clears the
            // body. The root of the created content must be a View or the cast throws.
            if (expander.BodyContentTemplate != null)
            {
                var view = (Xamarin.Forms.View)expander.BodyContentTemplate.CreateContent();
                expander.BodyContentView.Content = view;
            }
            else
                expander.BodyContentView.Content = null;
        }

        private void HeaderContent_OnTapped(object sender, EventArgs e)
        {
            Toggle();
        }

        private void Toggle(bool? forceState = null)
        {
            // A null forceState flips the state. For a tap on a collapsed view this assigns true
            // through the setter, which calls Toggle(true). That nested call sets the icons and
            // starts the fade, and then this call repeats the same steps.
            IsExpanded = forceState ?? !IsExpanded;
            ExpandIconText = IsExpanded ? ArrowUpText : ArrowDownText;
            ExpandIcon = IsExpanded ? ArrowUp : ArrowDown;
            if (IsExpanded)
            {
                // Starting from transparent makes the fade below read as a fade-in. On collapse
                // the body is hidden, so fading it to full opacity is not seen.
                BodyContentView.Opacity = 0;
            }

            BodyContentView.IsVisible = IsExpanded;
            BodyContentView.FadeTo(1, 400, Easing.SpringOut);
        }
    }
}
