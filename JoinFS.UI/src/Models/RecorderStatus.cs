namespace JoinFS.UI.Models;

/// <summary>
/// Skipped aircraft stay listed though they are not part of playback.
/// </summary>
public sealed record RecordedAircraft(string Callsign, string Model, string Id = "", bool Skipped = false);

/// <summary>
/// What's recording or playing right now.
/// </summary>
public sealed record RecorderStatus(bool Recording, bool Playing, bool Paused, bool Empty,
    double Time, double EndTime)
{
    /// <summary>
    /// Paused still counts as active; it only reflects recording or playing.
    /// </summary>
    public bool Active => Recording || Playing;
}
