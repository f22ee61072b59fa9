using Xamarin.Forms;

namespace lk.View
{
    /// <summary>
    /// The old bottom menu bar under the legacy vacancies page; it shows nothing of its own.
    /// </summary>
    public class MenuView : ContentView
    {
    }
}
