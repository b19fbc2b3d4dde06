/*
 * Immutable records for a flight plan and for an update notice.
 */
namespace JoinFS.UI.Models;

public sealed record FlightPlanData(string Callsign, string Type, string Rules,
    string From, string To, string Altitude, string Route, string Remarks)
{
    /// <summary>
    /// Callsign, Type and Rules are ignored here, and a null field would throw.
    /// </summary>
    public bool IsBlank => From.Length == 0 && To.Length == 0 &&
                            Route.Length == 0 && Remarks.Length == 0 && Altitude.Length == 0;
}

public sealed record UpdateInfo(string Version, string Url);
