using JoinFS.Net;

namespace JoinFS.Recording;

/// <summary>
/// One aircraft over the whole scene: what is known about it, and where it has been.
/// <see cref="Id"/> is the number the track went by in the recording; <see cref="Frames"/>
/// are its positions, identities, variables and events, oldest first.
/// </summary>
public sealed class SceneTrack
{
    public uint Id { get; init; }
    public string Nickname { get; init; } = "";
    public TrackOwner Owner { get; init; } = TrackOwner.Recorded;
    public string SourceApp { get; init; } = "";
    public string Simulator { get; init; } = "";
    public IdentityUpdate Identity { get; set; }

    public List<SceneFrame> Frames { get; } = new();

    /// <summary>A copy with its own frame list: the recording's list stays as it was whatever is done to this.</summary>
    public SceneTrack Copy()
    {
        var copy = new SceneTrack { Id = Id, Nickname = Nickname, Owner = Owner, SourceApp = SourceApp, Simulator = Simulator, Identity = Identity };
        copy.Frames.AddRange(Frames);
        return copy;
    }

    /// <summary>
    /// What the aircraft was at this moment: how far <see cref="Frames"/> got, and the values it had by
    /// then – carried over the frames before, because a track only says what changed. Frames at this
    /// moment itself are not counted.
    /// </summary>
    public SceneState StateAt(double time)
    {
        SceneFrame? position = null;
        var identity = Identity;
        Dictionary<uint, int>? integers = null;
        Dictionary<uint, float>? floats = null;
        Dictionary<uint, string>? texts = null;
        var next = 0;
        // Only frames strictly before the moment count, so a frame stamped at the time itself is
        // left for the track that continues from here.
        while (next < Frames.Count && Frames[next].Time < time)
        {
            switch (Frames[next])
            {
                // Both position kinds stand for "where it is", so whichever came last wins.
                case ScenePositionFrame or SceneObjectPositionFrame:
                    position = Frames[next];
                    break;
                case SceneIdentityFrame identityFrame:
                    identity = identityFrame.Identity;
                    break;
                case SceneVariablesFrame variablesFrame:
                    (var ints, var reals, var strings) = variablesFrame.ByKind();
                    Merge(ref integers, ints);
                    Merge(ref floats, reals);
                    Merge(ref texts, strings);
                    break;
            }
            next++;
        }
        // Next is the index of the first frame not counted; it equals Frames.Count when the time
        // lies after every frame.
        return new SceneState(next, position, identity, integers, floats, texts);
    }

    /// <summary>Whether the aircraft was on screen then: it has reported a position, and the track has not ended.</summary>
    public bool ShownAt(double time)
    {
        // A time past the last frame means the track has ended; at the last frame's time exactly
        // it can still be shown.
        if (Frames.Count == 0 || time > Frames[^1].Time) return false;
        foreach (var frame in Frames)
        {
            // Frames are oldest first, so reaching one at or after the time means no position came
            // before it.
            if (frame.Time >= time) return false;
            if (IsPosition(frame)) return true;
        }
        return false;
    }

    public void Shift(double seconds)
    {
        for (var index = 0; index < Frames.Count; index++)
        {
            // Frames are records, so the shifted frame is a new value put back in place, not an
            // edit of the old one.
            Frames[index] = Frames[index] with { Time = Frames[index].Time + seconds };
        }
    }

    /// <summary>
    /// Cut everything before <paramref name="time"/> – the state by then being carried in – and shift
    /// the rest to start at zero. Run on a copy: a frame cut out cannot be put back.
    /// </summary>
    public bool TrimStart(double time)
    {
        var state = StateAt(time);
        // Nothing at or after the time is left, so the track would be empty; false tells the
        // caller to drop it and the frames stay untouched.
        if (state.Next >= Frames.Count) return false;
        var tail = Frames.GetRange(state.Next, Frames.Count - state.Next);
        Frames.Clear();
        Identity = state.Identity;
        // The carried-over variables go in first, at the trim time, so after the shift they sit at
        // zero ahead of any later change.
        if (state.Integers != null || state.Floats != null || state.Strings != null)
        {
            Frames.Add(new SceneVariablesFrame(time, new VariableSyncUpdate { Entries = SceneVariablesFrame.Entries(state.Integers, state.Floats, state.Strings) }));
        }
        // A position frame already at this exact time makes the carried one redundant; otherwise
        // the last known position is restated at the cut so the aircraft has somewhere to stand
        // from the start.
        if (state.Position != null && !tail.Exists(frame => frame.Time == time && IsPosition(frame)))
        {
            Frames.Add(state.Position with { Time = time });
        }
        Frames.AddRange(tail);
        // For example, trimming at 12.5 s turns a frame at 14.0 s into one at 1.5 s, and the
        // carried state lands at 0.
        Shift(-time);
        return true;
    }

    /// <summary>
    /// Cut everything from <paramref name="time"/> on – identity, events and all. True if the aircraft
    /// still has a position left.
    /// </summary>
    public bool TrimEnd(double time)
    {
        // Frames at the cut time itself go too, matching StateAt, which does not count them.
        var index = Frames.FindIndex(frame => frame.Time >= time);
        if (index >= 0) Frames.RemoveRange(index, Frames.Count - index);
        return Frames.Exists(IsPosition);
    }

    private static bool IsPosition(SceneFrame frame) => frame is ScenePositionFrame or SceneObjectPositionFrame;

    /// <summary>
    /// <paramref name="from"/> laid onto <paramref name="into"/>: a later frame only says what changed,
    /// so what it leaves is still what it inherited. <paramref name="into"/> stays null while nothing
    /// has been said, to tell "not yet" from "set to nothing".
    /// </summary>
    internal static void Merge<T>(ref Dictionary<uint, T>? into, Dictionary<uint, T>? from)
    {
        if (from is null) return;
        // Created only once something arrives, so a null result still means no frame ever set that
        // kind.
        into ??= new();
        foreach ((var id, var value) in from) into[id] = value;
    }
}
