using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JoinFS.UI.ViewModels;

public static class CollectionSync
{
    /// <summary>
    /// Makes <paramref name="target"/> hold <paramref name="source"/> in its order, moving the items
    /// it already holds instead of replacing them, so views keep their state (selection, expansion).
    /// </summary>
    public static void Reconcile<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        var comparer = EqualityComparer<T>.Default;
        for (var i = 0; i < source.Count; i++)
        {
            if (i < target.Count && comparer.Equals(target[i], source[i])) continue;
            var found = -1;
            for (var j = i + 1; j < target.Count; j++)
                if (comparer.Equals(target[j], source[i])) { found = j; break; }
            if (found >= 0) target.Move(found, i);
            else target.Insert(i, source[i]);
        }
        while (target.Count > source.Count) target.RemoveAt(target.Count - 1);
    }
}
