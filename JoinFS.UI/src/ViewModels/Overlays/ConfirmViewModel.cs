/*
 * Shows a yes/no question as an overlay and hands the answer back through the Result task. The Yes
 * and No commands record their choice and then close, while closing by any other route records
 * Cancel. TrySetResult keeps whichever choice is set first and ignores later ones.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace JoinFS.UI.ViewModels.Overlays;

public sealed partial class ConfirmViewModel : OverlayViewModel
{
    private readonly TaskCompletionSource<ConfirmChoice> _result;

    public ConfirmViewModel(string title, string message, string yesText, string noText)
    {
        Title = title;
        Message = message;
        YesText = yesText;
        NoText = noText;
        // Running continuations asynchronously stops code awaiting Result from running inline
        // inside the Yes or No handler before Close is called.
        _result = new TaskCompletionSource<ConfirmChoice>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public override string Title { get; }
    public string Message { get; }
    public string YesText { get; }
    public string NoText { get; }
    public Task<ConfirmChoice> Result => _result.Task;

    protected override void OnClosing() => _result.TrySetResult(ConfirmChoice.Cancel);

    [RelayCommand]
    private void Yes()
    {
        _result.TrySetResult(ConfirmChoice.Yes);
        Close();
    }

    [RelayCommand]
    private void No()
    {
        _result.TrySetResult(ConfirmChoice.No);
        Close();
    }
}
