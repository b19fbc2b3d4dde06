/*
 * Types that pair a shortcut action with its on/off state and key combination text.
 */
namespace JoinFS.UI.Models;

public enum ShortcutAction { Displace, DriftFix, SlowDown, Ground }

public sealed record ShortcutBinding(ShortcutAction Action, bool Enabled, string Combination);
