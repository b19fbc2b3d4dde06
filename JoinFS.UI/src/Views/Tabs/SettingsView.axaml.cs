/*
 * Builds the settings tab's list rows in code and scrolls the page to whichever section the view
 * model marks as open. The constructor installs item panels and templates, clears the status
 * message once the view loads, and keeps a PropertyChanged subscription on the current
 * SettingsViewModel, moving it whenever the data context changes. A change to OpenSection queues a
 * scroll that finds that section's Border by its Tag and moves the page only when the section is
 * not fully visible.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs;

public partial class SettingsView : UserControl
{
    private SettingsViewModel? _settings;

    public SettingsView()
    {
        InitializeComponent();
        SetRowTemplates();

        Loaded += (_, _) =>
        {
            if (DataContext is SettingsViewModel vm)
                vm.StatusMessage = "";
        };

        DataContextChanged += (_, _) =>
        {
            // Unsubscribing from the previous view model first stops it from calling back into
            // this view after the data context has moved on.
            if (_settings is not null) _settings.PropertyChanged -= OnSettingsChanged;
            _settings = DataContext as SettingsViewModel;
            if (_settings is not null) _settings.PropertyChanged += OnSettingsChanged;
        };
    }

    /// <summary>The list rows come from the builders in SettingsView.Rows.cs, SettingsView.SettingField.cs and SettingsView.ItemBuilders.cs.</summary>
    private void SetRowTemplates()
    {
        // The builders' localized texts need no services.
        IServiceProvider services = null!;
        ProfileRows.ItemsPanel = new FuncTemplate<Panel?>(() => RowsPanel(services));
        ProfileRows.ItemTemplate = new FuncDataTemplate<ProfileFieldViewModel>((_, _) =>
        {
            var field = BuildSettingField();
            // The edit field shows only while its row's IsEditing is true, whereas the info row
            // above it always shows.
            field.Bind(IsVisibleProperty, new Binding(nameof(ProfileFieldViewModel.IsEditing)));
            return new StackPanel { Spacing = 6, Children = { InfoRow(services), field } };
        });
        Swatches.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ItemBuilders.BuildSwatchPanel(services));
        Swatches.ItemTemplate = new FuncDataTemplate<ISolidColorBrush>((_, _) => (Control)ItemBuilders.BuildSwatch(services));
        MapStylePicker.ItemTemplate = new FuncDataTemplate<MapStyleOption>((_, _) => (Control)ItemBuilders.BuildMapStyleName(services));
        ShortcutRows.ItemTemplate = new FuncDataTemplate<ShortcutRowViewModel>((_, _) => (Control)ItemBuilders.BuildShortcutRow(services));
        VariableRows.ItemsPanel = new FuncTemplate<Panel?>(() => RowsPanel(services));
        VariableRows.ItemTemplate = new FuncDataTemplate<VariableFileRowViewModel>((_, _) => VariableFileRow(services));
    }

    private void OnSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SettingsViewModel.OpenSection) || _settings?.OpenSection is not { } section)
            return;
        // Background priority lets pending higher-priority work such as layout run first, so the
        // section's bounds are current when they are measured.
        Dispatcher.UIThread.Post(() => ScrollTo(section), DispatcherPriority.Background);
    }

    private void ScrollTo(SettingsSectionViewModel section)
    {
        // The section's Border is matched by reference equality of its Tag with the view model,
        // and if no Border matches, nothing scrolls.
        var border = this.GetVisualDescendants().OfType<Border>().FirstOrDefault(b => b.Tag == section);
        if (border is null) return;
        if (Page.Content is not Avalonia.Visual content) return;
        // TranslatePoint yields null when the Border cannot be mapped into the page content, and
        // in that case the page stays where it is.
        var top = border.TranslatePoint(default, content)?.Y;
        if (top is null) return;
        // Example: with offset 100, viewport 400, top 520 and height 60, bottom is 580, which is
        // past 500, so the offset becomes 512 and leaves 8 pixels above the section.
        var bottom = top.Value + border.Bounds.Height;
        // only move when the section is (partly) off-screen
        if (top.Value < Page.Offset.Y || bottom > Page.Offset.Y + Page.Viewport.Height)
            Page.Offset = new Avalonia.Vector(Page.Offset.X, System.Math.Max(0, top.Value - 8));
    }
}
