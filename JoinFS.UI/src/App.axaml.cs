/*
 * Starts the desktop UI by building the main window and its view model, then driving that view
 * model from two UI-thread timers: one polls state every 250 ms and the other polls shortcuts
 * every 100 ms, until the window closes.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels;
using JoinFS.UI.Views;

namespace JoinFS.UI;

public class App : Application
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan ShortcutInterval = TimeSpan.FromMilliseconds(100);
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Any other lifetime gets no window and no timers; only the base call runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow();
            UiHost.MainWindowOrNull = window;
            var services = UiHost.CreateServices();
            var viewModel = new MainViewModel(services);
            window.DataContext = viewModel;
            desktop.MainWindow = window;

            var poll = new DispatcherTimer { Interval = PollInterval };
            poll.Tick += (_, _) =>
            {
                // Exceptions are caught and logged here so that one failing tick does not escape
                // into the dispatcher, and the timer keeps ticking.
                try { viewModel.Poll(); }
                catch (Exception ex) { UiHost.Log("New UI poll failed: " + ex); }
            };
            poll.Start();

            var shortcuts = new DispatcherTimer { Interval = ShortcutInterval };
            shortcuts.Tick += (_, _) =>
            {
                try { viewModel.PollShortcuts(); }
                catch (Exception ex) { UiHost.Log("New UI shortcut failed: " + ex); }
            };
            shortcuts.Start();
            window.Closed += (_, _) =>
            {
                // Stops both timers so the view model is no longer polled once its window is gone.
                poll.Stop();
                shortcuts.Stop();
            };
        }
        base.OnFrameworkInitializationCompleted();
    }
}
