/*
 * A ViewCell subclass whose empty constructor adds no content of its own.
 */
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    public class CustomCell : ViewCell
    {
        public CustomCell()
        {
            
        }
    }
}
