/*
 * Builds the row template for a list of new records on this page. Each row is a ViewCell holding a
 * gray-framed Expander. The Expander's header has a title label, an arrow image and a clear
 * button. Its body comes from LoadRecordContent, which builds a MissionFormTemplate with this page
 * as root. LoadItemTemplate produces one row's content straight away.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace lk.Pages.Mission.SendMission
{
    public partial class ThirdStep : ContentPage
    {
        /// <summary>
        /// CreateContent runs the template's factory, so each call returns a new ViewCell rather
        /// than a shared instance.
        /// </summary>
        object LoadItemTemplate() => CreateRecordTemplate().CreateContent();

        /// <summary>One destination's form, built with this page as the holder of its styles.</summary>
        object LoadRecordContent() => new MissionTemplate.MissionFormTemplate { root = this }.LoadDataTemplate();

        DataTemplate CreateRecordTemplate()
        {
            // The factory runs once per created item, so every row gets its own header, trigger
            // and Expander; a view can have only one parent, so these views cannot be shared
            // between rows.
            return new DataTemplate(() =>
            {
                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                header.Children.Add(new Label
                {
                    Text = "Новая запись",
                    FontSize = 30,
                    VerticalTextAlignment = TextAlignment.Center
                });

                var arrow = new Image
                {
                    Source = "arrowdown.png",
                    HeightRequest = 60,
                    WidthRequest = 60,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                // The binding looks up the nearest Expander ancestor of the arrow image; when the
                // trigger matches, the setter turns the arrow 180 degrees, and when it stops
                // matching the rotation returns to its previous value.
                var expandedTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsExpanded",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                    Value = "True"
                };
                expandedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.RotationProperty,
                    Value = 180d
                });
                arrow.Triggers.Add(expandedTrigger);
                header.Children.Add(arrow);

                header.Children.Add(new Button
                {
                    ImageSource = "icon_clear.png",
                    HeightRequest = 60,
                    WidthRequest = 60,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                });

                // Content is supplied as a template wrapping LoadRecordContent, so the form is
                // produced through that factory rather than assigned as one fixed view.
                var expandableView = new Expander
                {
                    StyleId = "expandableView",
                    BackgroundColor = Color.White,
                    Header = header,
                    ContentTemplate = new DataTemplate(LoadRecordContent)
                };

                // The gray background showing through the 1-unit padding forms a thin border
                // around the white Expander.
                var layout = new StackLayout
                {
                    Padding = new Thickness(1),
                    BackgroundColor = Color.Gray,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(expandableView);

                return new ViewCell { View = layout };
            });
        }
    }
}
