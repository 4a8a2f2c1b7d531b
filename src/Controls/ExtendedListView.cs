/*
 * Adds two calls to ListView, both routed through ScrollToRow, that jump without animation to the
 * first or the last row. The list is copied once into a snapshot before the walk. With grouping
 * on, the search goes group by group until it finds a group that has rows.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The chat and inbox lists, which scroll to their first or last row.
    public class ExtendedListView : ListView
    {
        public void ScrollToFirst() => ScrollToRow(first: true);

        public void ScrollToLast() => ScrollToRow(first: false);

        void ScrollToRow(bool first)
        {
            var source = ItemsSource?.Cast<object>().ToList();
            // Covers both a missing ItemsSource and an empty one: there is nothing to scroll to,
            // so the call returns quietly.
            if (source == null || source.Count == 0)
                return;
            var position = first ? ScrollToPosition.Start : ScrollToPosition.End;
            if (!IsGroupingEnabled)
            {
                ScrollTo(first ? source.First() : source.Last(), position, false);
                return;
            }
            // Walks the groups from the end when looking for the last row and skips any group that
            // is empty or not enumerable. For example, with groups [], [a, b] and [], ScrollToLast
            // lands on b in the second group.
            var groups = first ? source : Enumerable.Reverse(source);
            foreach (var group in groups)
            {
                var items = (group as IEnumerable)?.Cast<object>().ToList();
                if (items == null || items.Count == 0)
                    continue;
                ScrollTo(first ? items.First() : items.Last(), group, position, false);
                return;
            }
        }
    }
}
