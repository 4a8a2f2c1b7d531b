/*
 * A ViewCell whose layout comes from XAML compiled at build time, loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmptyCell : ViewCell
    {
		public EmptyCell ()
		{
			InitializeComponent ();
		}
	}
}
