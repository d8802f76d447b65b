using System.Windows;
using WellaTia.Services;

namespace WellaTia;

/// <summary>
/// Custom skinned message box. When no skin is set, the stock dialog is used.
/// </summary>
public static class LauncherSkin
{
    public static Func<Window?, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult>? Notice { get; set; }

    public static Action<MainWindow>? BuildMainWindow { get; set; }

    public static Action<Windows.SettingsWindow>? PrepareSettings { get; set; }

    internal static MessageBoxResult Show(string text, string title, MessageBoxButton buttons, MessageBoxImage icon)
        => Show(null, text, title, buttons, icon);

    internal static MessageBoxResult Show(Window? owner, string text, string title,
        MessageBoxButton buttons, MessageBoxImage icon) =>
        Notice is { } n ? n(owner, text, title, buttons, icon)
        : owner is not null ? MessageBox.Show(owner, text, title, buttons, icon)
        : MessageBox.Show(text, title, buttons, icon);
}

/// <summary>
/// Application entry + single-instance guard. Takes the instance lock
/// (retrying briefly right after a self-update replace, while the previous
/// instance is still releasing it).
/// </summary>
public partial class App : Application
{
    private Mutex? _mutex;
    private bool _ownsMutex;
    private bool _showingErrorDialog;

    protected override void OnStartup(StartupEventArgs e)
    {
        // A bad or unreadable settings file must not block startup.
        try { I18n.Set(AppPaths.LoadUserSettings().Language); } catch { /* keep default language */ }
        var updatedFrom = UpdateService.ParseUpdatedFrom(e.Args);
        // Health beacon goes out BEFORE the mutex retry window, so the
        // updater sees this instance alive even if the lock is not acquired.
        if (updatedFrom > 0) UpdateService.SignalAlive(updatedFrom);

        // Passing true requests ownership at creation. createdNew is false when another copy
        // already holds the mutex.
        _mutex = new Mutex(true, AppPaths.InstanceMutexName, out var createdNew);
        if (!createdNew && updatedFrom > 0)
        {
            // Only a copy launched by the updater waits, because the copy it replaced may still
            // hold the lock. An abandoned mutex passes to this thread, so that case counts as
            // acquired.
            try { createdNew = _mutex.WaitOne(TimeSpan.FromSeconds(30)); }
            catch (AbandonedMutexException) { createdNew = true; }
        }

        if (!createdNew)
        {
            LauncherSkin.Show(I18n.T("app_running"), I18n.T("app"), MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        _ownsMutex = true;
        if (updatedFrom > 0)
        {
            AppLog.Info($"登陆器已更新到 {UpdateService.LocalVersion()}。");
        }

        // This runs only after the lock is held, so a refused second copy never touches the update
        // files.
        UpdateService.CleanupSelfUpdateLeftovers();

        DispatcherUnhandledException += (_, args) =>
        {
            AppLog.Error("未处理异常", args.Exception);
            // Marking the exception handled keeps the app running after it is logged.
            args.Handled = true;
            // The flag stops a second error dialog from stacking while one is open. The dialog's
            // own message loop can raise further dispatcher exceptions.
            if (_showingErrorDialog) return;
            _showingErrorDialog = true;
            try
            {
                LauncherSkin.Show(I18n.T("app_error") + "\n\n" + args.Exception.Message,
                    I18n.T("app"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                _showingErrorDialog = false;
            }
        };
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ex) AppLog.Error("域异常", ex);
        };

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Only the owning thread may release the mutex, and releasing one this copy never acquired
        // throws, so a refused second copy skips the release.
        if (_ownsMutex)
        {
            try { _mutex?.ReleaseMutex(); } catch { /* ignore */ }
        }

        _mutex?.Dispose();
        base.OnExit(e);
    }
}
