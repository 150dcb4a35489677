using System.Collections.ObjectModel;

namespace TyckTill.Models;

/// <summary>
/// One group of a grouped list: its items, and the Key that the group header shows.
/// </summary>
public class Grouping<TKey, TItem> : ObservableCollection<TItem>
{
    public TKey Key { get; }

    public Grouping(TKey key, IEnumerable<TItem> items) : base(items)
    {
        Key = key;
    }
}
