/*
 * A ViewCell whose view tree is loaded from its compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExerciseCell : ViewCell
	{
		public ExerciseCell ()
		{
			InitializeComponent ();
		}
	}
}
