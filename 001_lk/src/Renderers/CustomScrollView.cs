using Xamarin.Forms;

namespace lk.Renderers
{
    /// <summary>The scroll view of the forms (the platform renderer may style it).</summary>
    public class CustomScrollView : ScrollView
    {
    }
}
