using Xamarin.Forms;

namespace lk.Renderers
{
    /// <summary>A button that shows its text as written.</summary>
    public class ButtonWithoutCaps : Button
    {
        public ButtonWithoutCaps()
        {
            TextTransform = TextTransform.None;
        }
    }
}
