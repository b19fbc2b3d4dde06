/*
 * Avalonia user control whose constructor does nothing beyond loading its markup layout.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace JoinFS.UI.Views
{
    public partial class CollapsedView : UserControl
    {
        public CollapsedView()
        {
            // Builds the controls declared in the paired AXAML file; without it the view stays
            // empty.
            InitializeComponent();
        }
    }
}
