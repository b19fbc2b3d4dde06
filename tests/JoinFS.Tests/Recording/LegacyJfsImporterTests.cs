/*
 * Builds legacy JFS recordings byte by byte with a BinaryWriter and checks what
 * LegacyJfsImporter.Read makes of them. File writes the short version first and then lets a body
 * delegate append the rest. Head, Motion and Recording produce the record layouts in the order the
 * importer consumes them. The tests cover a full file with one aircraft and one object, a file
 * that both tail layouts can read, and files the importer must refuse.
 */
using JoinFS.Net;
using JoinFS.Recording;
using Xunit;

namespace JoinFS.Tests.Recording;

public class LegacyJfsImporterTests
{
    /// <summary>
    /// Returns the bytes of one file: the version as a two-byte short, followed by whatever the
    /// body writes.
    /// </summary>
    static byte[] File(short version, Action<BinaryWriter> body)
    {
        var memory = new MemoryStream();
        using var writer = new BinaryWriter(memory);
        writer.Write(version);
        body(writer);
        // Flushing before ToArray puts everything the writer holds into the stream before it is
        // copied. The using declaration disposes the writer only after the return value has been
        // taken.
        writer.Flush();
        return memory.ToArray();
    }

    /// <summary>
    /// Writes a frame header, which is a kind byte followed by the frame time as a double.
    /// </summary>
    static void Head(BinaryWriter w, byte kind, double time) { w.Write(kind); w.Write(time); }

    /// <summary>
    /// Writes three doubles and then twelve floats with the values 0 to 11. The first double, 0.5,
    /// comes back as the position's Latitude.
    /// </summary>
    static void Motion(BinaryWriter w)
    {
        w.Write(0.5); w.Write(-1.0); w.Write(100.0);
        for (var i = 0; i < 12; i++) w.Write(i * 1f);
    }

    /// <summary>Version 21005, written with the ICAO type and airline trailing strings (no livery).</summary>
    static void Recording(BinaryWriter w)
    {
        // This leading int is the aircraft count. The comment in the two-layout test confirms that
        // the file body starts with it.
        w.Write(1);
        w.Write(true); w.Write("N123"); w.Write("pilot");
        // After the model string come a byte that is read back as TypeRole (2) and an int frame
        // count of 5. Exactly five Head frames follow.
        w.Write("C172"); w.Write((byte)2); w.Write(5);
        // This frame reads back as the SceneEventFrame at the start of the track, carrying two
        // uint values.
        Head(w, 10, 0.5); w.Write(66u); w.Write(9u);
        Head(w, 1, 1.0); Motion(w);
        // The asserted controls are these shorts divided by 16384. So -8192 gives a Rudder of
        // -0.5, 16384 gives an Elevator of 1, and 4096 gives a BrakeLeft of 0.25.
        foreach (short axis in new short[] { -8192, 16384, 0, 4096, 0 }) w.Write(axis);
        w.Write(12f); w.Write((byte)3);
        // Kinds 11, 12 and 13 each carry a ushort count of 1 and one entry. Each entry is a uint
        // id plus an int, a float or a string. StateAt later finds these as Integers[7] = -3,
        // Floats[8] = 0.5 and Strings[9] = "on".
        Head(w, 11, 1.5); w.Write((ushort)1); w.Write(7u); w.Write(-3);
        Head(w, 12, 2.0); w.Write((ushort)1); w.Write(8u); w.Write(0.5f);
        Head(w, 13, 2.5); w.Write((ushort)1); w.Write(9u); w.Write("on");
        // These are the trailing ICAO type and airline strings. Having them, and no livery, is
        // what makes TailLayout.Other the layout that reads the file.
        w.Write("C172"); w.Write("AAL");
        // This second count is the number of objects. Objects come after all the aircraft.
        w.Write(1);
        // The object is named "Tower", has a zero byte and has one frame. The test reads it back
        // as a non-aircraft track whose Model is "Tower".
        w.Write("Tower"); w.Write((byte)0); w.Write(1);
        Head(w, 0, 0.0); Motion(w); w.Write(30f); w.Write((byte)0);
        // These are the object's two trailing strings, left empty. Nothing may follow them, or
        // Read rejects the file for having trailing bytes.
        w.Write(""); w.Write("");
    }

    [Fact]
    public void ReadImportsTracksFramesAndIdentityWithTheLayoutThatReadsTheFile()
    {
        var result = LegacyJfsImporter.Read(new MemoryStream(File(21005, Recording)));

        // Only the Other layout consumes these exact bytes, so the result carries no warnings.
        Assert.Equal((21005, LegacyJfsImporter.TailLayout.Other), (result.Version, result.Layout));
        Assert.Empty(result.Scene.Warnings);
        var (plane, tower) = (result.Scene.Tracks[0], result.Scene.Tracks[1]);
        Assert.Equal((1u, "pilot", "N123", "C172", "C172", "AAL", true, true, (byte)2),
            (plane.Id, plane.Nickname, plane.Identity.Callsign, plane.Identity.Model, plane.Identity.IcaoType, plane.Identity.IcaoAirline,
             plane.Identity.IsAircraft, plane.Identity.IsPlane, plane.Identity.TypeRole));
        // The frame types follow the kinds as written: 10, then 1, then 11, 12 and 13.
        Assert.Equal([typeof(SceneEventFrame), typeof(ScenePositionFrame), typeof(SceneVariablesFrame), typeof(SceneVariablesFrame), typeof(SceneVariablesFrame)],
            plane.Frames.Select(f => f.GetType()));
        var position = ((ScenePositionFrame)plane.Frames[1]).Position;
        Assert.Equal((0.5, -0.5f, 1f, 0.25f, 12f, PositionStateFlags.GroundedHeight | PositionStateFlags.SkipDynamics),
            (position.Latitude, position.Rudder, position.Elevator, position.BrakeLeft, position.Elevation, position.StateFlags));
        // Using double.MaxValue as the time folds every frame into the state, so each variable's
        // last value is present.
        var state = plane.StateAt(double.MaxValue);
        Assert.Equal((-3, 0.5f, "on"), (state.Integers![7], state.Floats![8], state.Strings![9]));
        // The object gets the id that follows the aircraft's id, 2 after 1.
        Assert.Equal((2u, false, "Tower"), (tower.Id, tower.Identity.IsAircraft, tower.Identity.Model));
        Assert.Equal(30f, ((SceneObjectPositionFrame)tower.Frames.Single()).Position.Height);
    }

    [Fact]
    public void ReadWarnsWhenBothLayoutsReadTheFile()
    {
        // Four empty aircraft: 4 × 11 bytes read as the other layout, 4 × 10 and an object count of 0 as FS2024.
        var result = LegacyJfsImporter.Read(new MemoryStream(File(21004, w => { w.Write(4); w.Write(new byte[44]); })));

        // When both layouts consume the file exactly, Read settles on Fs2024 and adds one warning
        // instead of throwing.
        Assert.Equal(LegacyJfsImporter.TailLayout.Fs2024, result.Layout);
        Assert.Equal(4, result.Scene.Tracks.Count);
        Assert.Single(result.Scene.Warnings);
    }

    [Fact]
    public void ReadRefusesTooOldVersionsAndTrailingBytes()
    {
        // The same body is written under version 10021, which the importer refuses as too old.
        Assert.Throws<InvalidDataException>(() => LegacyJfsImporter.Read(new MemoryStream(File(10021, Recording))));
        // A single extra byte after a complete file must make Read throw. The reader has to end
        // exactly at the end of the stream.
        Assert.Throws<InvalidDataException>(() => LegacyJfsImporter.Read(new MemoryStream(File(21005, w => { Recording(w); w.Write((byte)0); }))));
    }
}
