using System.Collections.ObjectModel;

namespace SolmeVel.Helpers
{
    // The grouped lists of the exercise pages: sections bound to a ListView.
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}
