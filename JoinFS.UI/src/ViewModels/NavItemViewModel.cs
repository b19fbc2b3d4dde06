using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JoinFS.UI.ViewModels;

/// <summary>One sidebar entry; Command shows its page.</summary>
public sealed partial class NavItemViewModel : ObservableObject
{
    public NavItemViewModel(TabId tab, string title, string iconKey, ICommand command)
    {
        Tab = tab;
        Title = title;
        IconKey = iconKey;
        Command = command;
    }

    public TabId Tab { get; }
    public string Title { get; }
    /// <summary>The resource key of the icon geometry.</summary>
    public string IconKey { get; }
    public ICommand Command { get; }

    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private bool _hasUnread;
}
