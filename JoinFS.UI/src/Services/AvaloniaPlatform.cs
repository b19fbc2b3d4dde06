/*
 * Implements IPlatform on top of the main window's launcher and storage provider, so view models
 * can open links and files and show folder, open and save pickers without handling Avalonia types.
 * Launches are started and not awaited, so their results and failures are not seen here. Each
 * picker awaits its dialog and turns the chosen items into local paths.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace JoinFS.UI.Services;

/// <summary>The desktop's launcher and pickers, through the main window.</summary>
public sealed class AvaloniaPlatform(Window window) : IPlatform
{
    public void OpenUrl(string url) => _ = window.Launcher.LaunchUriAsync(new Uri(url));

    /// <summary>
    /// A path naming an existing directory opens as a folder; anything else, including a path that
    /// does not exist, is handed on as a file.
    /// </summary>
    public void OpenFile(string path) => _ = Directory.Exists(path)
        ? window.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(path))
        : window.Launcher.LaunchFileInfoAsync(new FileInfo(path));

    public async Task<string?> PickFolderAsync(string title)
    {
        var folders = await window.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
        return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
    }

    public async Task<IReadOnlyList<string>> PickFilesAsync(string title, bool allowMultiple, IReadOnlyList<string> patterns)
    {
        // With no patterns no filter is set; otherwise all patterns share one file type named
        // after them, e.g. "*.txt" and "*.cfg" give "*.txt, *.cfg".
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = allowMultiple,
            FileTypeFilter = patterns.Count == 0 ? null : [new FilePickerFileType(string.Join(", ", patterns)) { Patterns = patterns }],
        });
        // Items with no local path are dropped, so the result can be shorter than the selection,
        // or empty.
        return files.Select(f => f.TryGetLocalPath()).OfType<string>().ToArray();
    }

    public async Task<string?> PickSaveFileAsync(string title, string suggestedName)
    {
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            DefaultExtension = Path.GetExtension(suggestedName).TrimStart('.'),
        });
        return file?.TryGetLocalPath();
    }
}
