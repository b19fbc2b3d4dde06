using JoinFS.UI.Localization;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Shows why a model was chosen for an aircraft: the outcome, the compared attributes (the decisive
/// one marked), the steps taken and a report to copy.
/// </summary>
public sealed class ExplainMatchViewModel(MatchExplanation explanation) : OverlayViewModel
{
    public override string Title => Loc.F("Explain Match: {0}", explanation.Callsign);

    public string Outcome => explanation.Outcome;
    public string Note => explanation.Note;
    public IReadOnlyList<ExplainRow> Rows => explanation.Rows;
    public IReadOnlyList<string> Steps => explanation.Steps;
    public string Source => explanation.Source;
    public string Report => explanation.Report;
}
