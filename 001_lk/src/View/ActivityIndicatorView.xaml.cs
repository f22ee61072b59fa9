/*
 * Code-behind for a reusable content view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityIndicatorView : ContentView
	{
		public ActivityIndicatorView ()
		{
			InitializeComponent ();
		}
	}
}
