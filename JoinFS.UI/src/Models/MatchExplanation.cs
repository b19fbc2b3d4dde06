/*
 * Plain records describing a match for one callsign: rows comparing requested and matched
 * attribute values, plus outcome, steps, source and report text.
 */
using System.Collections.Generic;

namespace JoinFS.UI.Models;

public sealed record ExplainRow(string Attribute, string Requested, string Matched, bool Decisive = false);

public sealed record MatchExplanation(string Callsign, string Outcome, string Note,
    IReadOnlyList<ExplainRow> Rows, IReadOnlyList<string> Steps, string Source, string Report);
