// Stand-in for the host's selection event: the items of a selection change, each with whether it
// was added or removed.
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Events;

namespace Melmedex.UI
{
    public enum UISelectionChange
    {
        Added,
        Removed
    }

    public class Selection<T>
    {
        internal Selection(IEnumerable<T> items)
        {
            Items = items.ToList();
        }

        public IEnumerable<T> Items { get; }
    }

    public class UISelectionEvent : StandardEvent
    {
        private readonly Dictionary<object, UISelectionChange> _changes = new Dictionary<object, UISelectionChange>();

        public UISelectionEvent(IEnumerable<object> items, UISelectionChange change)
            : base("Selection Changed", "Selection", "UI")
        {
            foreach (var item in items)
            {
                _changes[item] = change;
            }
        }

        public Selection<T> GetSelection<T>() => new Selection<T>(_changes.Keys.OfType<T>());

        public UISelectionChange GetChange(object item) => _changes[item];
    }
}
