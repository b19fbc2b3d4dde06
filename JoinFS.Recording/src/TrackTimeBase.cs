namespace JoinFS.Recording;

/// <summary>
/// Age and overdue once a track's clock has gone a while without a sample.
/// </summary>
public sealed class TrackTimeBase
{
    public const double OverdueSeconds = 0.5;

    private double offset;
    private bool hasPosition;
    private double latestPosition;
    private double latestArrival;

    public double Position(double now, double sampleTime)
    {
        // The offset is fixed by the first sample only; later samples keep that mapping.
        if (!hasPosition)
        {
            offset = now - sampleTime;
            hasPosition = true;
        }
        latestPosition = sampleTime + offset;
        latestArrival = now;
        return latestPosition;
    }

    /// <summary>
    /// Extrapolates only past the overdue grace. Example: last arrival 10.0, now 11.0 gives
    /// latestPosition + 0.5. With no sample yet it returns now.
    /// </summary>
    public double Other(double now) =>
        hasPosition ? latestPosition + Math.Max(0.0, now - latestArrival - OverdueSeconds) : now;
}
