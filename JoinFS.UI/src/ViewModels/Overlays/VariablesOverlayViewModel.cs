using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// The variable files of one model: add files through a picker, remove the selected one, or open it
/// to edit. Where the catalog cannot pick models, the model is chosen by type and variation (Simple).
/// Changes are applied once, when the overlay closes.
/// </summary>
public sealed partial class VariablesOverlayViewModel : OverlayViewModel
{
    private readonly IVariablesCatalog _catalog;
    private readonly IPlatform _platform;
    private string _model;
    private bool _changed;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveFileCommand), nameof(EditFileCommand))]
    private string? _selectedVariableFile;

    [ObservableProperty] private string? _errorText;

    public VariablesOverlayViewModel(string model, IVariablesCatalog catalog, IModelCatalog models, IPlatform platform)
    {
        _model = model;
        _catalog = catalog;
        _platform = platform;
        if (IsSimple)
        {
            var all = models.GetModels();
            Simple = new ModelPickerViewModel(all, all.FirstOrDefault(m => m.Title == model));
            Simple.PropertyChanged += OnSimpleChanged;
            _model = Simple.ReplacementModel;
        }
        Reload();
    }

    public override string Title => Loc.T("Variables");

    public bool IsSimple => !_catalog.CanPickModel;

    /// <summary>The type and variation picker; null where the catalog picks models itself.</summary>
    public ModelPickerViewModel? Simple { get; }

    public string ModelName => _model;

    public ObservableCollection<string> VariableFiles { get; } = new();

    private void OnSimpleChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ModelPickerViewModel.Selected)) return;
        _model = Simple!.ReplacementModel;
        OnPropertyChanged(nameof(ModelName));
        Reload();
    }

    private void Reload()
    {
        CollectionSync.Reconcile(VariableFiles, _catalog.GetFiles(_model));
        ErrorText = null;
    }

    [RelayCommand]
    private async Task AddFilesAsync()
    {
        var picked = await _platform.PickFilesAsync(Loc.T("Add variable files"), true, ["*.txt"]);
        if (picked.Count == 0) return;
        _catalog.AddFiles(_model, [.. picked.Select(InFolder)]);
        _changed = true;
        Reload();
    }

    /// <summary>A file in the variables folder is kept by its name there, any other by its full path.</summary>
    private string InFolder(string file)
    {
        var relative = Path.GetRelativePath(_catalog.FilesFolder, file);
        return relative.StartsWith("..") || Path.IsPathRooted(relative) ? file : relative;
    }

    private bool HasSelection => SelectedVariableFile != null;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void RemoveFile()
    {
        _catalog.RemoveFile(_model, VariableFiles.IndexOf(SelectedVariableFile!));
        _changed = true;
        Reload();
    }

    /// <summary>Built-in files ship with the program and are not edited.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void EditFile()
    {
        var file = SelectedVariableFile!;
        if (_catalog.IsBuiltIn(file))
        {
            ErrorText = Loc.F("{0} is built in and cannot be edited.", file);
            return;
        }
        ErrorText = null;
        _platform.OpenFile(Path.Combine(_catalog.FilesFolder, file));
    }

    protected override void OnClosing()
    {
        if (_changed) _catalog.Apply();
        _changed = false;
    }
}
