using global::Avalonia.Collections;
using JoinFS.UI.Localization;
using global::Avalonia;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Media;


namespace JoinFS.UI.Views.Overlays
{
    /// <summary>
    /// Code-behind only loads the XAML; all state and commands come from the VariablesViewModel
    /// bound as DataContext.
    /// </summary>
    public class VariablesView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Passing true loads the XAML, which builds the visual tree.
        /// </summary>
        public VariablesView() => InitializeComponent(true);
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.22.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
