/*
 * Shows a case type's name as a selectable card, where each tap on the name flips IsCheck and
 * swaps the card between a highlight colour with white text and white with black text.
 */
using lk.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    public partial class ReferenceView : ContentView
    {
        public Models.BCCaseType BCCase;
        public bool IsCheck;
        public ReferenceView(Models.BCCaseType BCCase)
        {
            InitializeComponent();
            this.BCCase = BCCase;
            SName.Text = BCCase.Name;
        }
        private void SName_Clicked(object sender, System.EventArgs e)
        {
            Core.Helper.Blocking(sender, false);
            // IsCheck starts false, so the first tap selects the card and a second tap deselects
            // it.
            IsCheck = !IsCheck;
            cv.BackgroundColor = IsCheck ? Color.FromHex("#00487c") : Color.White;
            SName.TextColor = IsCheck ? Color.White : Color.Black;
            Core.Helper.Blocking(sender, true);
        }
    }
}
