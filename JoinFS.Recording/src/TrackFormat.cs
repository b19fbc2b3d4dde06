using System;
using System.Collections.Generic;
using System.Text;
using JoinFS.Net;

namespace JoinFS.Recording;

/// <summary>
/// The header that opens a track: its owner, the host's nickname, the application the
/// track came from, and the simulator name the source reported.
/// </summary>
public readonly record struct TrackOpenV1(
    TrackOwner Owner,
    string     Nickname,
    string     SourceApp,
    string     Simulator)
{
    /// <summary>
    /// The body after its kind byte:
    /// <code>owner u8 | nickname | sourceApp | simulator</code>
    /// each string being a varint byte-length followed by UTF-8. String lengths have no
    /// ceiling in the format.
    /// </summary>
    public byte[] Encode()
    {
        List<byte> bytes = new(32) { (byte) Owner };
        WriteString(bytes, Nickname);
        WriteString(bytes, SourceApp);
        WriteString(bytes, Simulator);
        return bytes.ToArray();
    }

    public static TrackOpenV1 Decode(ReadOnlySpan<byte> body)
    {
        if (body.Length < 1)
            throw new FormatException("A track-open body needs its owner byte.");

        // Strings start right after the owner byte and must be read in the same order Encode wrote
        // them.
        int at = 1;
        string nickname  = ReadString(body, ref at);
        string sourceApp = ReadString(body, ref at);
        string simulator = ReadString(body, ref at);
        // The owner byte is cast without checking, so an unknown value still decodes.
        return new TrackOpenV1((TrackOwner) body[0], nickname, sourceApp, simulator);
    }

    private static void WriteString(List<byte> bytes, string text)
    {
        // A null string is written as length zero, so it decodes back as an empty string rather
        // than null.
        byte[] utf8   = Encoding.UTF8.GetBytes(text ?? "");
        ulong  length = (ulong) utf8.Length;
        // Varint length, low 7 bits first with the high bit marking more to follow; 300 becomes
        // 0xAC 0x02.
        while (length >= 0x80)
        {
            bytes.Add((byte) (length | 0x80));
            length >>= 7;
        }
        bytes.Add((byte) length);
        bytes.AddRange(utf8);
    }

    private static string ReadString(ReadOnlySpan<byte> body, ref int at)
    {
        ulong length = 0;
        int   shift  = 0;
        while (true)
        {
            // A ulong holds at most ten 7-bit groups, so a shift past 63 means a malformed varint
            // rather than a real length.
            if (at >= body.Length || shift > 63)
                throw new FormatException("A track-open string has a damaged length.");

            byte b = body[at++];
            length |= (ulong) (b & 0x7F) << shift;
            if ((b & 0x80) == 0) break;
            shift += 7;
        }

        // Compared as ulong so a huge decoded length cannot wrap negative when cast to int;
        // anything longer than the bytes left is rejected before slicing.
        if (length > (ulong) (body.Length - at))
            throw new FormatException("A track-open string runs past the end of the body.");

        string text = Encoding.UTF8.GetString(body.Slice(at, (int) length));
        at += (int) length;
        return text;
    }
}

/// <summary>
/// One timestamped snapshot of the shared scene. Each frame type carries the body of the
/// corresponding messenger message, decoded, with the moment it was captured.
/// </summary>
public abstract record SceneFrame(double Time)
{
    /// <summary>The moment the frame was captured.</summary>
    public double Time { get; init; } = Time;
}

/// <summary>A user's position and state, as their client reported it: the body of the matching messenger message.</summary>
public sealed record ScenePositionFrame(double Time, PositionUpdate Position) : SceneFrame(Time);

/// <summary>An AI-object position snapshot: the body of the matching messenger message.</summary>
public sealed record SceneObjectPositionFrame(double Time, ObjectPositionUpdate Position) : SceneFrame(Time);

/// <summary>A user's synchronised sim variables: the body of the matching messenger message.</summary>
public sealed record SceneVariablesFrame(double Time, VariableSyncUpdate Variables) : SceneFrame(Time)
{
    /// <summary>
    /// Group the wire frame's entries by declared kind.
    /// </summary>
    public (Dictionary<uint, int>?, Dictionary<uint, float>?, Dictionary<uint, string>?) ByKind()
    {
        Dictionary<uint, int>?    integers = null;
        Dictionary<uint, float>?  floats   = null;
        Dictionary<uint, string>? strings  = null;

        // Entries of any other kind are dropped, and a kind with no entries yields null rather
        // than an empty dictionary.
        foreach (VariableEntry entry in Variables.Entries ?? new List<VariableEntry>())
        {
            switch (entry.Kind)
            {
                // A repeated Vuid within one kind keeps the last entry's value.
                case VariableKind.Integer: (integers ??= new()) [entry.Vuid] = entry.IntValue;   break;
                case VariableKind.Float:   (floats   ??= new()) [entry.Vuid] = entry.FloatValue; break;
                // A null string value is stored as empty, so the dictionary never holds null.
                case VariableKind.Text:    (strings  ??= new()) [entry.Vuid] = entry.StringValue ?? ""; break;
            }
        }

        return (integers, floats, strings);
    }

    /// <summary>The wire shape for kind-grouped variable changes.</summary>
    public static List<VariableEntry> Entries(
        Dictionary<uint, int>?    integers,
        Dictionary<uint, float>?  floats,
        Dictionary<uint, string>? strings)
    {
        // Entries come out integers first, then floats, then text; null dictionaries add nothing,
        // so all-null input gives an empty list.
        List<VariableEntry> entries = new();
        foreach (KeyValuePair<uint, int> pair in integers ?? new Dictionary<uint, int>())
            entries.Add(new VariableEntry { Vuid = pair.Key, Kind = VariableKind.Integer, IntValue = pair.Value });
        foreach (KeyValuePair<uint, float> pair in floats ?? new Dictionary<uint, float>())
            entries.Add(new VariableEntry { Vuid = pair.Key, Kind = VariableKind.Float,   FloatValue = pair.Value });
        foreach (KeyValuePair<uint, string> pair in strings ?? new Dictionary<uint, string>())
            entries.Add(new VariableEntry { Vuid = pair.Key, Kind = VariableKind.Text,    StringValue = pair.Value });
        return entries;
    }
}

/// <summary>
/// A scene event: an identifier and its data, both carried verbatim.
/// </summary>
public sealed record SceneEventFrame(double Time, uint EventId, uint Data) : SceneFrame(Time);

/// <summary>An identity update: the body of the matching messenger message.</summary>
public sealed record SceneIdentityFrame(double Time, IdentityUpdate Identity) : SceneFrame(Time);
