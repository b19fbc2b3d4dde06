using JoinFS.Net;

namespace JoinFS.Recording;

/// <summary>
/// What a <see cref="SceneTrack"/> is at one moment: where its cursor stands in the frame list, and
/// the state the aircraft has by then – the last identity, position and value of each variable
/// set earlier in the track.
/// </summary>
public sealed record SceneState(int Next, SceneFrame? Position, IdentityUpdate Identity,
    Dictionary<uint, int>? Integers, Dictionary<uint, float>? Floats, Dictionary<uint, string>? Strings);
