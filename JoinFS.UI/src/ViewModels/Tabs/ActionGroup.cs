namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>A titled column of links in an opened row.</summary>
public sealed record ActionGroup(string Title, IReadOnlyList<ActionLink> Links);
