namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// A title plus text the user reads and dismisses.
/// </summary>
public sealed class MessageViewModel : OverlayViewModel
{
    private readonly string _title;

    public MessageViewModel(string title, string message)
    {
        _title = title;
        Message = message;
    }

    /// <summary>
    /// A null title becomes ""; HasTitle lets the view hide an empty one.
    /// </summary>
    public override string Title => _title ?? "";
    public bool HasTitle => !string.IsNullOrEmpty(_title);
    public string Message { get; }
}
