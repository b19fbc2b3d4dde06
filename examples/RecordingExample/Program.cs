using System.Net;
using JoinFS.Net;
using JoinFS.Net.Crypto;
using JoinFS.Recording;
using JoinFS.Recording.Format;

var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "joinfs-recording-example")).FullName;
Console.WriteLine($"Files go to {folder}");

// 1. Capture six seconds of two made-up aircraft climbing side by side; the first raises its gear at 3 s.
var captured = Path.Combine(folder, "captured.jfs2");
var capture = Jfs2Capture.Create(captured, "RecordingExample", "none", DateTime.UtcNow, Console.WriteLine);
capture.OpenTrack(1, 0, TrackOwner.Local, "alice", "RecordingExample", "none",
    new IdentityUpdate { IsAircraft = true, IsPlane = true, Callsign = "ALC1", Model = "Trainer" });
capture.OpenTrack(2, 0, TrackOwner.Network, "bob", "RecordingExample", "none",
    new IdentityUpdate { IsAircraft = true, IsPlane = true, Callsign = "BOB2", Model = "Airliner" });
for (var t = 0.0; t <= 6; t += 0.25)
{
    for (uint track = 1; track <= 2; track++)
    {
        var position = new PositionUpdate { Latitude = 0.9 + t * 1e-5, Longitude = 0.05 + track * 1e-3, Altitude = 1000 * track + 5 * t };
        capture.Position(track, t, ref position);
    }
    capture.Variables(1, t, new() { [1] = t < 3 ? 1 : 0 }, null, null);
}
capture.Finish(vuid => "GEAR HANDLE");
Console.WriteLine($"1. Captured {capture.TrackCount} aircraft: {capture.PositionCount} positions, {capture.VariableRecordCount} variable changes, {capture.KeyframeCount} keyframes.");

// 2. Load it back as a scene.
Jfs2Scene scene;
using (var file = File.OpenRead(captured)) scene = Jfs2Scene.Load(file);
Console.WriteLine($"2. Loaded a scene that started {scene.StartUtc:u}: "
    + string.Join(", ", scene.Tracks.Select(t => $"{t.Identity.Callsign} with {t.Frames.Count} frames up to {t.Frames[^1].Time} s")));

// 3. Keep 2 s to 5 s of every aircraft.
var trimmed = scene.Tracks.Select(t => t.Copy()).Where(t => t.TrimStart(2) && t.TrimEnd(3)).ToList();
Console.WriteLine("3. Trimmed: " + string.Join(", ", trimmed.Select(t => $"{t.Identity.Callsign} with {t.Frames.Count} frames from {t.Frames[0].Time} to {t.Frames[^1].Time} s")));

// 4. Write the trimmed scene, and 5. print the file it made.
var edited = Path.Combine(folder, "trimmed.jfs2");
var written = Jfs2SceneWriter.Write(edited, trimmed, "RecordingExample", scene.StartUtc.AddSeconds(2), Console.WriteLine);
Console.WriteLine($"4. Wrote {written.Tracks} aircraft and {written.Frames} frames to {edited}.");
Console.WriteLine("5. What the written file holds:");
using (var reader = RecordingReader.Open(edited)) RecordingDump.Write(Console.Out, reader);

// 6. Cut a copy of the capture short, as a crash would, and repair it.
var cut = Path.Combine(folder, "cut.jfs2");
var bytes = File.ReadAllBytes(captured);
File.WriteAllBytes(cut, bytes[..(bytes.Length * 2 / 3)]);
var repair = RecordingRepair.Repair(cut);
using (var reader = RecordingReader.Open(cut))
{
    Console.WriteLine($"6. Repaired a copy cut to {bytes.Length * 2 / 3} of {bytes.Length} bytes: dropped {repair.BytesDropped} bytes past the last whole block, "
        + $"closed {repair.TracksClosed} tracks, {repair.Chunks} chunks now; finished: {reader.IsFinished}, up to {reader.Chunks[^1].TMax / 1e6} s.");
}

// 7. Agree a secret between two key pairs, then issue a stateless cookie and check it.
var alicePair = P256KeyPair.Generate();
var bobPair = P256KeyPair.Generate();
var aliceSecret = new byte[P256.SharedSecretSize];
var bobSecret = new byte[P256.SharedSecretSize];
alicePair.Agree(bobPair.PublicKey, aliceSecret);
bobPair.Agree(alicePair.PublicKey, bobSecret);
Console.WriteLine($"7. Agreed secret {Convert.ToHexString(aliceSecret)}, the same on both sides: {aliceSecret.SequenceEqual(bobSecret)}.");
var cookies = new StatelessCookie();
var source = new IPEndPoint(IPAddress.Loopback, 6112);
var cookie = new byte[StatelessCookie.Size];
cookies.Issue(0, source, "hello"u8, cookie);
Console.WriteLine($"   Cookie {Convert.ToHexString(cookie)} valid for its source: {cookies.Validate(1, source, "hello"u8, cookie)}, "
    + $"for another port: {cookies.Validate(1, new IPEndPoint(source.Address, 6113), "hello"u8, cookie)}, "
    + $"after two secret lifetimes: {cookies.Validate(2 * StatelessCookie.SecretLifetimeSeconds, source, "hello"u8, cookie)}.");
