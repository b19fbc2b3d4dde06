/*
 * Writes a plain-text diagnostic report of an opened recording to a TextWriter: edition and finish
 * state, start time, metadata, kinds sorted by id, tracks, attachments and one line per chunk.
 * With includeRecords set, each chunk is decoded through the reader and each record is printed
 * with a hex preview of its body; damage is listed last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

/// <summary>Human readable rendering of a recording, for diagnostics.</summary>
public static class RecordingDump
{
	public static void Write(TextWriter o, RecordingReader r, bool includeRecords = false, int maxBodyBytes = 16)
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		RecordingHeader h = r.Header;
		o.WriteLine($"JFS2 edition {h.FormatMajor}.{h.FormatMinor}, {(r.IsFinished ? "finished" : "UNFINISHED")}");
		// Start time is microseconds since the Unix epoch, converted to ticks at 10 per
		// microsecond: 1_500_000 becomes 15_000_000 ticks, 1.5 s after the epoch.
		o.WriteLine($"start {DateTimeOffset.UnixEpoch.AddTicks(h.StartUtcMicroseconds * TimeSpan.TicksPerMicrosecond):u}");
		foreach (KeyValuePair<string, string> kv in h.Metadata) o.WriteLine($"  {kv.Key} = {kv.Value}");
		o.WriteLine("kinds");
		foreach (KindBinding kind in r.Kinds.OrderBy(k => k.Id)) o.WriteLine($"  {kind.Id} {kind.Name} v{kind.Version}");
		o.WriteLine("tracks");
		foreach (TrackInfo t in r.Tracks) o.WriteLine($"  {t.Id} {Seconds(t.FirstTime)}..{Seconds(t.LastTime)} s{(t.IsOpen ? " (open)" : "")} {t.Callsign} {t.Model}".TrimEnd());
		o.WriteLine("attachments");
		foreach (Attachment a in r.Attachments) o.WriteLine($"  {a.Name} ({a.MediaType}, {a.Bytes.Length.ToString(inv)} bytes)");
		o.WriteLine("chunks");
		for (int i = 0; i < r.Chunks.Count; i++)
		{
			ChunkInfo c = r.Chunks[i];
			o.WriteLine($"  #{i} @{c.Offset} {Seconds(c.TMin)}..{Seconds(c.TMax)} s{(c.IsKeyframe ? " keyframe" : "")}{(c.PrecededByGap ? " after-gap" : "")}");
			if (!includeRecords) continue;
			if (!r.TryReadChunk(i, out RecordChunk chunk)) { o.WriteLine("    (unreadable)"); continue; }
			foreach (RecordEntry e in chunk.Records)
			{
				ReadOnlySpan<byte> body = e.Body.Span;
				// Math.Min keeps the slice in range for short bodies; with the default 16, a
				// 40-byte body shows 32 hex digits followed by "...".
				string hex = Convert.ToHexString(body.Slice(0, Math.Min(body.Length, maxBodyBytes)));
				KindBinding? kind = r.GetKind(e.Kind);
				o.WriteLine($"    {(e.IsSnapshot ? "snap" : "    ")} t={Seconds(e.Time)} track={e.Track} {kind?.Name}/v{kind?.Version} len={body.Length} {hex}{(body.Length > maxBodyBytes ? "..." : "")}");
			}
			if (!chunk.IsComplete) o.WriteLine("    (records stop here: damaged)");
		}
		// Printed after the chunks because TryReadChunk adds its read failures to this same list,
		// so problems met while decoding records appear here too.
		if (r.Damage.Count > 0)
		{
			o.WriteLine("damage");
			foreach (Jfs2Damage d in r.Damage) o.WriteLine($"  @{d.Offset} {d.Kind}: {d.Message}");
		}
	}

	/// <summary>
	/// Keeps up to six decimals, which is microsecond precision, and drops trailing zeros:
	/// 1_500_000 prints "1.5".
	/// </summary>
	private static string Seconds(long micros) => (micros / 1_000_000.0).ToString("0.######", CultureInfo.InvariantCulture);
}
