using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The workout's grouped list (exercises with their set rows). Pages flip IsCellUpdated to
    // have the rows shown again from their items, and set ItemPosition then flip IsScrolled to
    // scroll: ItemPosition is a row index counting each group's header row on Android, and a
    // group index on iOS.
    public class SolmeVelListViewCache : ListView
    {
        public static readonly BindableProperty IsCellUpdatedProperty =
            BindableProperty.Create(nameof(IsCellUpdated), typeof(bool), typeof(SolmeVelListViewCache), false,
                propertyChanged: (bindable, oldValue, newValue) => ((SolmeVelListViewCache)bindable).RebindCells());

        public static readonly BindableProperty ItemPositionProperty =
            BindableProperty.Create(nameof(ItemPosition), typeof(int), typeof(SolmeVelListViewCache), 0);

        public static readonly BindableProperty IsScrolledProperty =
            BindableProperty.Create(nameof(IsScrolled), typeof(bool), typeof(SolmeVelListViewCache), false,
                propertyChanged: (bindable, oldValue, newValue) => ((SolmeVelListViewCache)bindable).ScrollToItemPosition());

        public bool IsCellUpdated
        {
            get => (bool)GetValue(IsCellUpdatedProperty);
            set => SetValue(IsCellUpdatedProperty, value);
        }

        public int ItemPosition
        {
            get => (int)GetValue(ItemPositionProperty);
            set => SetValue(ItemPositionProperty, value);
        }

        public bool IsScrolled
        {
            get => (bool)GetValue(IsScrolledProperty);
            set => SetValue(IsScrolledProperty, value);
        }

        // Binds each row made so far to its item again, so it shows the item's values now.
        void RebindCells()
        {
            var items = ((ITemplatedItemsView<Cell>)this).TemplatedItems;
            if (IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Rebind(group.HeaderContent);
                    foreach (var cell in group)
                        Rebind(cell);
                }
            }
            else
            {
                foreach (var cell in items)
                    Rebind(cell);
            }
        }

        static void Rebind(Cell cell)
        {
            if (cell?.BindingContext == null)
                return;
            var item = cell.BindingContext;
            cell.BindingContext = null;
            cell.BindingContext = item;
        }

        void ScrollToItemPosition()
        {
            var source = ItemsSource?.Cast<object>().ToList();
            if (source == null || ItemPosition < 0)
                return;
            if (!IsGroupingEnabled)
            {
                if (ItemPosition < source.Count)
                    ScrollTo(source[ItemPosition], ScrollToPosition.Start, false);
                return;
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (ItemPosition < source.Count)
                    ScrollToGroup(source[ItemPosition], null);
                return;
            }
            var row = 0;
            foreach (var group in source)
            {
                if (row++ == ItemPosition)
                {
                    ScrollToGroup(group, null);
                    return;
                }
                foreach (var item in (group as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    if (row++ == ItemPosition)
                    {
                        ScrollToGroup(group, item);
                        return;
                    }
                }
            }
        }

        // Scrolls to item, or to the group's first row when item is null.
        void ScrollToGroup(object group, object item)
        {
            item = item ?? (group as IEnumerable)?.Cast<object>().FirstOrDefault();
            if (item != null)
                ScrollTo(item, group, ScrollToPosition.Start, false);
        }
    }
}
