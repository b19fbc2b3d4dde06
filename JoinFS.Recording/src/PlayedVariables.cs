/*
 * Holds the integer, float and string variables being played, keyed by uint, filled from frames by
 * Merge or replaced by Set. Due paces them to at most once per Interval seconds.
 */
using JoinFS.Recording.Format;

namespace JoinFS.Recording;

public sealed class PlayedVariables
{
    public const double Interval = 0.2;

    /// <summary>
    /// Starting at MinValue lets the first Due call pass whatever the time.
    /// </summary>
    private double next = double.MinValue;
    private Dictionary<uint, int>? integers;
    private Dictionary<uint, float>? floats;
    private Dictionary<uint, string>? strings;

    public Dictionary<uint, int>? Integers { get => integers; }
    public Dictionary<uint, float>? Floats { get => floats; }
    public Dictionary<uint, string>? Strings { get => strings; }

    public void Clear()
    {
        integers = null;
        floats = null;
        strings = null;
        next = double.MinValue;
    }

    public void Merge(SceneVariablesFrame frame)
    {
        var (i, f, s) = frame.ByKind();
        SceneTrack.Merge(ref integers, i);
        SceneTrack.Merge(ref floats, f);
        SceneTrack.Merge(ref strings, s);
    }

    public void Set(SceneState state)
    {
        // Clearing first makes the state replace the held variables instead of adding to them.
        Clear();
        SceneTrack.Merge(ref integers, state.Integers);
        SceneTrack.Merge(ref floats, state.Floats);
        SceneTrack.Merge(ref strings, state.Strings);
    }

    /// Once per <see cref="Interval"/>.
    public bool Due(double now)
    {
        if (now < next)
            return false;
        // The next slot advances even when nothing is held: Due(1.0) sets next to 1.2, so Due(1.1)
        // returns false.
        next = now + Interval;
        return integers != null || floats != null || strings != null;
    }
}
