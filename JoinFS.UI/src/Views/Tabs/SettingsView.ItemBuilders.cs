/*
 * Builds, in code, the controls for three kinds of settings items: colour swatches that flow in a
 * wrap panel, map style names, and keyboard shortcut rows. Each builder takes a service provider
 * and returns a new control tree whose data context is the item it shows. The controls read their
 * item through compiled binding paths whose property getters, and one setter, come from
 * ItemProperties. A swatch's command is the exception: it climbs to the enclosing list's
 * SimulatorSettingsViewModel, so every swatch shares one command and passes its own item as the
 * parameter.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using JoinFS.UI.Localization;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs
{
    public partial class SettingsView
    {
        private partial class ItemBuilders
        {
            /// <summary>
            /// Holds the swatches; a WrapPanel lays them out horizontally and starts a new line
            /// when the row runs out of width.
            /// </summary>
            public static object BuildSwatchPanel(IServiceProvider serviceProvider)
            {
                return new WrapPanel();
            }

            public static object BuildSwatch(IServiceProvider serviceProvider)
            {
                // Padding is zero so the bound background fills the whole 24 by 24 button, and the
                // 6 right and bottom margins space each swatch from the neighbours the wrap panel
                // places after and below it.
                var button = new Button
                {
                    Width = 24d,
                    Height = 24d,
                    Padding = new Thickness(0d, 0d, 0d, 0d),
                    Margin = new Thickness(0d, 0d, 6d, 6d),
                    CornerRadius = new CornerRadius(6d, 6d, 6d, 6d)
                };
                // A compiled binding with no path binds to the data context itself, so the
                // swatch's item becomes its background.
                button.Bind(TemplatedControl.BackgroundProperty, new CompiledBindingExtension());
                button.Bind(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BorderButtonBrush"));
                // The button's own data context is the swatch item, which has no pick command, so
                // the path climbs to the nearest ItemsControl ancestor (level 0 is the first one
                // found). It then casts that ancestor's DataContext to SimulatorSettingsViewModel
                // and reads PickColorCommand.
                button.Bind(Button.CommandProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Ancestor(typeof(ItemsControl), 0)
                        .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                        .TypeCast<SimulatorSettingsViewModel>()
                        .Property(ItemProperties.PickColorCommand(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // The item itself is passed to the shared command, which is how it knows which
                // swatch was clicked.
                button.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());
                return button;
            }

            /// <summary>
            /// The getter casts the data context to MapStyleOption, so this template only fits
            /// items of that type.
            /// </summary>
            public static object BuildMapStyleName(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(ItemProperties.MapStyleName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                return textBlock;
            }

            /// <summary>
            /// Each row is a border with only a 1-unit top line, so stacked rows are separated by
            /// single rules; the 7 top and bottom padding gives the row its height.
            /// </summary>
            public static object BuildShortcutRow(IServiceProvider serviceProvider)
            {
                var border = new Border();
                border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSoftBrush"));
                border.BorderThickness = new Thickness(0d, 1d, 0d, 0d);
                border.Padding = new Thickness(0d, 7d, 0d, 7d);

                // The label takes the remaining width, the combination gets a fixed 140 so values
                // line up from row to row, and the last column is sized to the link.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,140,Auto")
                };
                border.Child = grid;

                var checkBox = new CheckBox();
                grid.Children.Add(checkBox);
                Grid.SetColumn(checkBox, 0);
                // The ShortcutEnabled setter stores v is true, so a null (indeterminate) check
                // state is written back as false, not left unset.
                checkBox.Bind(ToggleButton.IsCheckedProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(ItemProperties.ShortcutEnabled(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // The label is the check box's content, so clicking the text also toggles the
                // shortcut.
                checkBox.Bind(ContentControl.ContentProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(ItemProperties.ShortcutLabel(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));

                var valueText = new TextBlock();
                grid.Children.Add(valueText);
                Grid.SetColumn(valueText, 1);
                // The combination has a getter only, so the row shows it but cannot edit it;
                // changing it goes through the link's command.
                valueText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(ItemProperties.ShortcutCombination(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // The "mono" class and the muted brush set the combination apart from the label.
                valueText.Classes.Add("mono");
                valueText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("MutedBrush"));
                valueText.VerticalAlignment = VerticalAlignment.Center;

                var changeButton = new Button();
                grid.Children.Add(changeButton);
                Grid.SetColumn(changeButton, 2);
                changeButton.Classes.Add("link");
                changeButton.Classes.Add("strong");
                // The 14 left margin keeps the link clear of the fixed-width combination column.
                changeButton.Margin = new Thickness(14d, 0d, 0d, 0d);
                changeButton.VerticalAlignment = VerticalAlignment.Center;
                // The command is read from the row's own view model, unlike the swatch, which
                // reaches up to an ancestor.
                changeButton.Bind(Button.CommandProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(ItemProperties.ShortcutChangeCommand(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // The "Change…" text may come back either as a binding or as a fixed value; a
                // binding lets the label follow the current language.
                SetLocalized(changeButton, ContentControl.ContentProperty, new TExtension("Change…").ProvideValue(serviceProvider));

                // The border is the row's root; the grid and its three children hang under it.
                return border;
            }
        }
    }

    /// <summary>
    /// The properties the compiled bindings of the settings rows above read, each as the binding
    /// path's property info: the name (for change notification), getter, setter and type.
    /// </summary>
    internal static class ItemProperties
    {
        /// <summary>SimulatorSettingsViewModel.PickColorCommand, the command every swatch shares.</summary>
        public static IPropertyInfo PickColorCommand() => new ClrPropertyInfo(nameof(SimulatorSettingsViewModel.PickColorCommand),
            o => ((SimulatorSettingsViewModel)o).PickColorCommand, null, typeof(ICommand));

        /// <summary>MapStyleOption.Name, the text of a map style in the picker.</summary>
        public static IPropertyInfo MapStyleName() => new ClrPropertyInfo(nameof(MapStyleOption.Name),
            o => ((MapStyleOption)o).Name, null, typeof(string));

        /// <summary>ShortcutRowViewModel.Enabled, read and written by the row's check box.</summary>
        public static IPropertyInfo ShortcutEnabled() => new ClrPropertyInfo(nameof(ShortcutRowViewModel.Enabled),
            o => ((ShortcutRowViewModel)o).Enabled, (o, v) => ((ShortcutRowViewModel)o).Enabled = v is true, typeof(bool));

        /// <summary>ShortcutRowViewModel.Label, the action named beside the check box.</summary>
        public static IPropertyInfo ShortcutLabel() => new ClrPropertyInfo(nameof(ShortcutRowViewModel.Label),
            o => ((ShortcutRowViewModel)o).Label, null, typeof(string));

        /// <summary>ShortcutRowViewModel.Combination, the key combination shown in the row.</summary>
        public static IPropertyInfo ShortcutCombination() => new ClrPropertyInfo(nameof(ShortcutRowViewModel.Combination),
            o => ((ShortcutRowViewModel)o).Combination, null, typeof(string));

        /// <summary>ShortcutRowViewModel.ChangeCommand, behind the row's "Change…" link.</summary>
        public static IPropertyInfo ShortcutChangeCommand() => new ClrPropertyInfo(nameof(ShortcutRowViewModel.ChangeCommand),
            o => ((ShortcutRowViewModel)o).ChangeCommand, null, typeof(ICommand));
    }
}
