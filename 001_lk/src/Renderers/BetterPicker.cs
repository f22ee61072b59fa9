using Xamarin.Forms;

namespace lk.Renderers
{
    /// <summary>The picker of the forms (the platform renderer may style it).</summary>
    public class BetterPicker : Picker
    {
    }
}
