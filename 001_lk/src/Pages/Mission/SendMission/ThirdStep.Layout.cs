/*
 * Builds this page in code; the list's items and the add button's command bind to "Expands" and
 * "AddButton" on the BindingContext.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission {
    public partial class ThirdStep : ContentPage {
        private void InitializeComponent() {
            BackgroundColor = Color.White;
            NavigationPage.SetHasNavigationBar(this, false);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("LbStyle", labelStyle);

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 10f });
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) });
            Resources.Add("FrStyle", frameStyle);

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            entryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 16d });
            Resources.Add("EnStyle", entryStyle);

            var pickerStyle = new Style(typeof(Picker));
            pickerStyle.Setters.Add(new Setter { Property = Picker.TextColorProperty, Value = Color.Black });
            pickerStyle.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 16d });
            pickerStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            Resources.Add("PckStyle", pickerStyle);

            var addButton = new Button {
                Text = "ДОБАВИТЬ МЕСТО НАЗНАЧЕНИЯ",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            addButton.SetBinding(Button.CommandProperty, "AddButton");

            var addButtonBorder = new StackLayout {
                Padding = new Thickness(1),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 10)
            };
            addButtonBorder.Children.Add(addButton);

            var estimateButton = new Button {
                Text = "РАССЧИТАТЬ СМЕТУ",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            var estimateButtonBorder = new StackLayout {
                Padding = new Thickness(1),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };
            estimateButtonBorder.Children.Add(estimateButton);

            var commentEditor = new Editor {
                Placeholder = "Комментарий",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HeightRequest = 100
            };

            var commentBorder = new StackLayout {
                Padding = new Thickness(1),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
                HeightRequest = 100
            };
            commentBorder.Children.Add(commentEditor);

            var footer = new StackLayout();
            footer.Children.Add(addButtonBorder);
            footer.Children.Add(estimateButtonBorder);
            footer.Children.Add(commentBorder);

            var listView = new ListView {
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "Expands");
            listView.ItemTemplate = new DataTemplate(LoadItemTemplate);
            listView.Footer = footer;

            var listContainer = new StackLayout {
                Margin = new Thickness(15)
            };
            listContainer.Children.Add(listView);

            var root = new StackLayout();
            root.Children.Add(listContainer);

            Content = root;
        }
    }
}
