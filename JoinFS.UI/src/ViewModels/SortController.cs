using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JoinFS.UI.ViewModels;

/// <summary>
/// The sort of one table: clicking a column's header sorts by it in its own first direction, clicking
/// it again reverses. onChanged runs after every change so the owner re-applies the order.
/// </summary>
public sealed class SortController<T>
{
    private readonly Action _onChanged;
    private readonly List<(SortColumn Column, Func<T, IComparable?> Key, bool Descending)> _columns = new();
    private string _key;
    private bool _descending;

    public SortController(Action onChanged, string initialKey)
    {
        _onChanged = onChanged;
        _key = initialKey;
    }

    public SortColumn Add(string key, string header, Func<T, IComparable?> selector, bool descending = false)
    {
        var column = new SortColumn(key, header, Sort);
        _columns.Add((column, selector, descending));
        // The initial column starts in its own first direction.
        if (key == _key) _descending = descending;
        Mark();
        return column;
    }

    public IEnumerable<T> Apply(IEnumerable<T> items)
    {
        var active = _columns.FirstOrDefault(c => c.Column.Key == _key);
        if (active.Column == null) return items;
        return _descending
            ? items.OrderByDescending(active.Key, KeyComparer.Instance)
            : items.OrderBy(active.Key, KeyComparer.Instance);
    }

    private void Sort(SortColumn column)
    {
        if (column.Key == _key) _descending = !_descending;
        else
        {
            _key = column.Key;
            _descending = _columns.First(c => c.Column == column).Descending;
        }
        Mark();
        _onChanged();
    }

    private void Mark()
    {
        foreach (var (column, _, _) in _columns)
            column.SetDirection(column.Key == _key ? _descending : null);
    }

    /// <summary>Text sorts without regard to case; nulls come first.</summary>
    private sealed class KeyComparer : IComparer<IComparable?>
    {
        public static readonly KeyComparer Instance = new();

        public int Compare(IComparable? x, IComparable? y) =>
            x is string a && y is string b
                ? StringComparer.CurrentCultureIgnoreCase.Compare(a, b)
                : Comparer<IComparable?>.Default.Compare(x, y);
    }
}

/// <summary>A sortable header: its text carries ▲ or ▼ while the table is sorted by it.</summary>
public sealed partial class SortColumn : ObservableObject
{
    private readonly string _title;
    private readonly Action<SortColumn> _sort;

    internal SortColumn(string key, string title, Action<SortColumn> sort)
    {
        Key = key;
        _title = title;
        _header = title;
        _sort = sort;
    }

    public string Key { get; }

    [ObservableProperty] private string _header;

    /// <summary><paramref name="descending"/> is null when the table is sorted by another column.</summary>
    internal void SetDirection(bool? descending)
    {
        Header = descending switch { null => _title, true => _title + " ▼", false => _title + " ▲" };
    }

    [RelayCommand]
    private void Sort() => _sort(this);
}
