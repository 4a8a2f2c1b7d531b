/*
 * A Xamarin.Forms list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddExerciseCell : ViewCell
    {
        
        public AddExerciseCell()
        {
            // Builds the XAML-declared view tree for this cell.
            InitializeComponent();
        }
    }
}
