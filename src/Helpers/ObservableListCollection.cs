using System.Collections.ObjectModel;

namespace SolmeVel.Helpers
{
    // The lists the user orders by moving rows; Move keeps the order shown on screen.
    public class ObservableListCollection<T> : ObservableCollection<T>
    {
    }
}
