using System;
using Avalonia.Input;
using JoinFS.UI.Localization;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Waits for the next key combination (its view hands over every key pressed) and gives it to
/// <c>captured</c>, then closes. A modifier pressed on its own is part of a combination still to come.
/// </summary>
public sealed class ShortcutCaptureViewModel : OverlayViewModel
{
    private readonly Action<string> _captured;

    public ShortcutCaptureViewModel(string action, Action<string> captured)
    {
        _captured = captured;
        Message = Loc.F("Press the new key combination for {0}.", action);
    }

    public override string Title => Loc.T("Change shortcut");

    public string Message { get; }

    /// <summary>False for a modifier key alone, which is not taken.</summary>
    public bool Capture(Key key, KeyModifiers modifiers)
    {
        if (key is Key.None or Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift
            or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin)
            return false;
        _captured(new KeyGesture(key, modifiers).ToString());
        Close();
        return true;
    }
}
