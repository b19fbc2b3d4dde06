/*
 * Tests SceneTrack's timeline operations on one small track of seven frames. StateAt folds earlier
 * frames into a state, ShownAt decides visibility, and TrimStart and TrimEnd cut the track. Two
 * helpers used during playback are also tested: PlayedVariables paces resending of variable state,
 * and TrackTimeBase maps clock times against position arrivals.
 */
using JoinFS.Net;
using JoinFS.Recording;
using Xunit;

namespace JoinFS.Tests.Recording;

public class SceneTrackTests
{
    /// <summary>
    /// Builds a position frame whose only field is the latitude.
    /// </summary>
    static ScenePositionFrame At(double time, double latitude) => new(time, new PositionUpdate { Latitude = latitude });

    /// <summary>
    /// Builds a variables frame with a single integer entry.
    /// </summary>
    static SceneVariablesFrame Integer(double time, uint vuid, int value) =>
        new(time, new VariableSyncUpdate { Entries = [new() { Vuid = vuid, Kind = VariableKind.Integer, IntValue = value }] });

    /// <summary>
    /// The frames are in time order from 0 to 6. Variable 1 becomes 1 and later 5, the identity
    /// changes from A to B at time 3, positions fall at times 1, 4 and 6, and an event falls at
    /// time 5.
    /// </summary>
    static SceneTrack Track()
    {
        var track = new SceneTrack { Id = 1, Identity = new IdentityUpdate { Callsign = "A" } };
        track.Frames.AddRange(new SceneFrame[]
        {
            Integer(0, 1, 1), At(1, 0.1), Integer(2, 1, 5), new SceneIdentityFrame(3, new IdentityUpdate { Callsign = "B" }),
            At(4, 0.4), new SceneEventFrame(5, 9, 9), At(6, 0.6),
        });
        return track;
    }

    [Fact]
    public void StateAtCarriesEarlierFramesAndShownAtNeedsAPositionBeforeTheEnd()
    {
        var track = Track();
        var state = track.StateAt(4);

        // At time 4 the frames at times 0 to 3 are folded in. Next is 4, the index of the first
        // frame not yet applied. So the position is still the one from time 1 (latitude 0.1), even
        // though a position frame sits at exactly time 4.
        Assert.Equal((4, "B", 5), (state.Next, state.Identity.Callsign, state.Integers![1]));
        Assert.Equal(0.1, ((ScenePositionFrame)state.Position!).Position.Latitude);
        // A time counts as shown only when a position frame lies strictly before it and the time
        // does not pass the last frame. At 1 the only position is at the same instant, so the
        // result is false. At 6.5 the time is past the final frame at 6, so the result is false.
        Assert.Equal([false, false, true, true, false], new[] { 0.5, 1, 1.5, 6, 6.5 }.Select(track.ShownAt));
    }

    [Fact]
    public void TrimStartCarriesStateToTheCutAndTrimEndCutsTheRest()
    {
        var original = Track();
        // The test trims a Copy, and the assertion on the original's frame count shows that the
        // copy does not share the original's frame list.
        var trimmed = original.Copy();

        Assert.True(trimmed.TrimStart(4.5));
        Assert.Equal(7, original.Frames.Count);
        Assert.Equal("B", trimmed.Identity.Callsign);
        // Cutting at 4.5 folds the earlier frames into new frames at time 0: the variables with
        // value 5 and the position with latitude 0.4. The identity B is carried over as well. The
        // later frames are shifted by 4.5, so the event at 5 moves to 0.5 and the position at 6
        // moves to 1.5.
        Assert.Equal([(typeof(SceneVariablesFrame), 0.0), (typeof(ScenePositionFrame), 0.0), (typeof(SceneEventFrame), 0.5), (typeof(ScenePositionFrame), 1.5)],
            trimmed.Frames.Select(f => (f.GetType(), f.Time)));
        Assert.Equal(0.4, ((ScenePositionFrame)trimmed.Frames[1]).Position.Latitude);
        Assert.Equal(5, ((SceneVariablesFrame)trimmed.Frames[0]).ByKind().Item1![1]);

        // Cutting the end at 4 keeps the four frames at times 0 to 3. The frame at time 4 and
        // everything after it is dropped. A later cut at 1 returns false.
        Assert.True(original.TrimEnd(4));
        Assert.Equal(4, original.Frames.Count);
        Assert.False(original.TrimEnd(1));
    }

    [Fact]
    public void PlayedVariablesAreDueOncePerIntervalAfterSet()
    {
        var played = new PlayedVariables();
        // Before Set there is no state, so nothing is ever due.
        Assert.False(played.Due(0));

        played.Set(Track().StateAt(10));
        // After the first due time at 0.05, time 0.2 is only 0.15 later and is not due. Time 0.25
        // is 0.2 later and is due again.
        Assert.True(played.Due(0.05));
        Assert.False(played.Due(0.2));
        Assert.True(played.Due(0.25));
        // Set took the state at time 10, so the last value of variable 1, which is 5, is what gets
        // played.
        Assert.Equal(5, played.Integers![1]);
    }

    [Fact]
    public void TrackTimeBaseRunsOnOnlyPastTheOverdueGrace()
    {
        var time = new TrackTimeBase();
        // Before any position has arrived, Other passes the clock time straight through.
        Assert.Equal(3.0, time.Other(3.0));

        Assert.Equal(100.0, time.Position(100, 2));
        // Within the grace after the position at 100, the other clock is held at 100. At 101 it
        // runs on, but stays 0.5 behind at 100.5.
        Assert.Equal(100.0, time.Other(100.4));
        Assert.Equal(100.5, time.Other(101));
        Assert.Equal(101.0, time.Position(103, 3));
    }
}
