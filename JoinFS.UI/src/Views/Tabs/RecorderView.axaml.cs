/*
 * Avalonia user control whose layout comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace JoinFS.UI.Views.Tabs
{
    public partial class RecorderView : UserControl
    {
        public RecorderView()
        {
            // Passing true makes the generated initializer load that XAML markup.
            InitializeComponent(true);
        }
    }
}
