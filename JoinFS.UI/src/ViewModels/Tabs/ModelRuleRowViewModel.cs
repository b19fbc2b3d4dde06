using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One rule of the matching table. The row is kept while its rule lives, so Update swaps the
/// substitute in place; only rules the user made (not default ones) can be removed.
/// </summary>
public sealed partial class ModelRuleRowViewModel : ObservableObject
{
    private readonly ModelMatchingViewModel _owner;

    [ObservableProperty] private string _substitute;

    public ModelRuleRowViewModel(ModelRule rule, ModelMatchingViewModel owner)
    {
        _owner = owner;
        Original = rule.Original;
        IsRemovable = !rule.IsDefault;
        _substitute = rule.Substitute;
    }

    public string Original { get; }

    public bool IsRemovable { get; }

    public void Update(ModelRule rule) => Substitute = rule.Substitute;

    [RelayCommand]
    private Task EditAsync() => _owner.EditAsync(this);

    [RelayCommand]
    private void Remove() => _owner.Remove(this);
}
