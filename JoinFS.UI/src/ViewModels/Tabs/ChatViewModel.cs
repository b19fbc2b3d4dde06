using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The session's chat. The "New messages" divider sits at the first message from someone else
/// after the read mark; showing the tab marks everything read, and the divider goes with the next
/// message.
/// </summary>
public sealed partial class ChatViewModel : ObservableObject, IPolled, IShownAware
{
    private readonly IChatSource _chat;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string _draft = "";

    [ObservableProperty] private string _draftWatermark = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private bool _canChat;

    public ChatViewModel(AppServices services)
    {
        _chat = services.Chat;
        Load();
        Poll();
    }

    public ObservableCollection<ChatMessage> Messages { get; } = new();

    /// <summary>Picks up new messages and whether sending is allowed.</summary>
    public void Poll()
    {
        if (_chat.GetMessages().Count != Messages.Count) Load();
        CanChat = _chat.IsConnected && _chat.CanSend;
        DraftWatermark = !_chat.IsConnected ? Loc.T("Join a session to chat")
            : !_chat.CanSend ? Loc.T("Sending messages is not allowed in this session")
            : Loc.T("Type a message and press Enter");
    }

    public void OnShown()
    {
        Load();
        _chat.MarkRead();
    }

    private void Load()
    {
        var readUpTo = _chat.ReadUpTo;
        var divided = false;
        var messages = new List<ChatMessage>();
        foreach (var message in _chat.GetMessages())
        {
            var first = !divided && !message.IsOwn && message.Time > readUpTo;
            divided |= first;
            messages.Add(message with { IsFirstUnread = first });
        }
        CollectionSync.Reconcile(Messages, messages);
    }

    private bool CanSend => CanChat && Draft.Trim().Length > 0;

    [RelayCommand(CanExecute = nameof(CanSend))]
    private void Send()
    {
        _chat.Send(Draft.Trim());
        Draft = "";
        Load();
    }
}
