/*
 * Avalonia user control whose constructor only calls InitializeComponent to load its
 * markup-defined content.
 */
using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class PasswordPromptView : UserControl
{
    public PasswordPromptView() => InitializeComponent();
}
