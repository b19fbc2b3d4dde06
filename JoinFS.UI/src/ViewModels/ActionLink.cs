using System.Windows.Input;

namespace JoinFS.UI.ViewModels;

/// <summary>One link among a row's actions: the text shown, what it runs and an optional tooltip.</summary>
public sealed record ActionLink(string Display, ICommand Command, string? Tooltip = null);
