using System;

namespace JoinFS.UI.Models;

/// <summary>One chat line, shaped for display.</summary>
public sealed record ChatMessage(string From, string Text,
    string Callsign = "", double Time = 0, bool IsLocal = false, bool IsOwn = false,
    DateTime At = default, bool IsFirstUnread = false)
{
    /// <summary>Who's speaking, with the callsign when there is one; empty for what was
    /// typed here or when there is no sender.</summary>
    public string Label => From.Length == 0 || IsOwn ? ""
        : (Callsign.Length == 0 ? From : $"{From} · {Callsign}") + ": ";

    /// <summary>The time a line was seen, local clock.</summary>
    public string Stamp => At == default ? "" : At.ToString("t") + "  ";
}
