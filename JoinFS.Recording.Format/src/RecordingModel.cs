using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

/// <summary>
/// The decoded structure of a recording: its Header, its chunk Index (or an equivalent pass over a
/// file that lost it to a crash) and its Attach chain. Records are decoded on demand.
/// </summary>
/// <remarks>
/// Without a usable final Index the file is read by walking the block chain from the front and
/// taking what holds together. The result is the same shape either way.
/// </remarks>
internal sealed partial class RecordingModel
{
	public RecordingHeader Header { get; private set; } = null!;
	public Dictionary<uint, KindBinding> Kinds { get; } = new();
	public List<ChunkInfo> Chunks { get; private set; } = new();
	public List<TrackInfo> Tracks { get; private set; } = new();
	public List<Attachment> Attachments { get; } = new();
	public List<Jfs2Damage> Damage { get; } = new();

	public bool IsFinished { get; private set; }
	public long HeaderEnd { get; private set; }
	public long ValidEnd { get; private set; }

	public static RecordingModel Load(Stream s)
	{
		long length = s.Length;
		Span<byte> sig = stackalloc byte[Jfs2.MagicLength];
		// The file must be at least 8 bytes and open with the magic; anything else is rejected
		// before any block is read.
		if (!(length >= Jfs2.MagicLength && BlockCodec.TryReadExactly(s, 0, sig)) || !sig.SequenceEqual(Jfs2.Magic))
			throw new Jfs2FormatException(Jfs2Failure.NotJfs2, "Not a JFS2 file.");

		BlockStatus st = BlockCodec.Read(s, Jfs2.MagicLength, length, out Block header);
		if (st != BlockStatus.Ok || (BlockType)header.Type != BlockType.Header)
			throw new Jfs2FormatException(Jfs2Failure.HeaderDamaged, "The header block is missing or damaged.");

		RecordingHeader parsed;
		try { parsed = BlockCodec.ParseHeader(header.Body); }
		catch (BodyException ex) { throw new Jfs2FormatException(Jfs2Failure.HeaderDamaged, "The header block is damaged: " + ex.Message); }
		// Only major version 1 is read, and any required feature bit makes the file unreadable,
		// since records it relies on could not be understood.
		if (parsed.FormatMajor != Jfs2.FormatMajor)
			throw new Jfs2FormatException(Jfs2Failure.UnsupportedMajor, $"Format major version {parsed.FormatMajor} is not supported.");
		if (parsed.RequiredFeatures != 0)
			throw new Jfs2FormatException(Jfs2Failure.UnsupportedFeatures, "The file requires features this build does not have.");

		// The header block follows the 8-byte magic, so the first block after it starts at 8 plus
		// the header block size.
		RecordingModel model = new() { Header = parsed, HeaderEnd = Jfs2.MagicLength + header.Size };
		model.ValidEnd = model.HeaderEnd;

		// A file without a usable finished Index is read by the recovery scan instead.
		if (!model.TryLoadFinished(s, length)) model.Scan(s, length);
		return model;
	}

	/// <summary>Rebuilds the track summary by decoding every chunk in the list.</summary>
	private void RebuildTracks(Stream s)
	{
		Dictionary<uint, ScanTrack> tracks = new();
		List<Jfs2Damage> junk = new();
		for (int i = 0; i < Chunks.Count; i++)
		{
			if (BlockCodec.Read(s, Chunks[i].Offset, s.Length, out Block blk) != BlockStatus.Ok) continue;
			// Decode errors here go into a throwaway list so a rebuild does not report damage
			// twice.
			RecordChunk? chunk = ChunkCodec.Decode(blk, Chunks[i].Offset, i, Kinds.ContainsKey, junk, false);
			if (chunk != null) Accumulate(tracks, chunk);
		}
		Tracks = ToTrackInfos(tracks);
	}

	/// <summary>The recovery pass: walk the block chain and take whatever verifies.</summary>
	private void Scan(Stream s, long length)
	{
		long scanEnd = length;
		Span<byte> sig = stackalloc byte[8];
		// A trailing end marker takes the last 20 bytes; they are left out of the scan so they are
		// not read as a block.
		if (length - Jfs2.FooterLength >= HeaderEnd && BlockCodec.TryReadExactly(s, length - 8, sig)
			&& sig.SequenceEqual(Jfs2.EndMagic))
		{
			scanEnd = length - Jfs2.FooterLength;
		}

		Dictionary<uint, ScanTrack> tracks = new();
		bool skipped = false;
		long pos = HeaderEnd;
		while (pos < scanEnd)
		{
			BlockStatus st = BlockCodec.Read(s, pos, scanEnd, out Block blk);
			// A truncated block is taken as the cut-off end of a crashed recording and ends the
			// scan quietly.
			if (st == BlockStatus.Truncated) break;
			if (st == BlockStatus.TooLong)
			{
				Damage.Add(new Jfs2Damage(DamageKind.BlockLength, pos, "A block length is implausible; reading stopped."));
				break;
			}
			if (st == BlockStatus.CrcFail)
			{
				// Skip the block and take what follows rather than throwing the whole recording away.
				Damage.Add(new Jfs2Damage(DamageKind.BlockCrc, pos, "A block failed its CRC and was skipped."));
				// Marks the next chunk as following a gap, so its decoding does not rely on what
				// came before.
				skipped = true;
				pos += blk.Size;
				continue;
			}

			switch ((BlockType)blk.Type)
			{
				case BlockType.Header:
					Damage.Add(new Jfs2Damage(DamageKind.UnexpectedBlock, pos, "A second Header block was ignored."));
					break;
				case BlockType.Schema:
					TryBind(Kinds, blk.Body, pos, Damage);
					break;
				case BlockType.Chunk:
				{
					RecordChunk? chunk = ChunkCodec.Decode(blk, pos, Chunks.Count, Kinds.ContainsKey, Damage, skipped);
					// A chunk that fails to decode also counts as a gap for the chunk after it.
					if (chunk == null) skipped = true;
					else
					{
						skipped = false;
						Chunks.Add(chunk.Info);
						Accumulate(tracks, chunk);
					}
					break;
				}
				case BlockType.Attach:
					try { Attachments.Add(BlockCodec.ParseAttach(blk.Body)); }
					catch (BodyException) { Damage.Add(new Jfs2Damage(DamageKind.UnexpectedBlock, pos, "An Attach block did not parse and was ignored.")); }
					break;
			}
			pos += blk.Size;
			// Every block but an Index extends the valid part of the file.
			if ((BlockType)blk.Type != BlockType.Index) ValidEnd = pos;
		}

		Tracks = ToTrackInfos(tracks);
	}

	/// <summary>
	/// Registers a Schema block, or ignores it: the first binding for an id is kept.
	/// </summary>
	private static bool TryBind(Dictionary<uint, KindBinding> kinds, ReadOnlySpan<byte> body, long offset, List<Jfs2Damage>? damage)
	{
		try
		{
			KindBinding bound = BlockCodec.ParseSchema(body);
			// Id 0 and a second, different binding for an id already bound are refused; a repeat
			// of the same binding is accepted.
			if (bound.Id == 0 || (kinds.TryGetValue(bound.Id, out KindBinding other) && other != bound))
			{
				damage?.Add(new Jfs2Damage(DamageKind.UnexpectedBlock, offset, $"Schema binds kind id {bound.Id} again or to 0; ignored."));
				// Returns false only when no damage list is given, so a caller without one learns
				// of the refusal.
				return damage != null;
			}
			kinds[bound.Id] = bound;
			return true;
		}
		catch (BodyException) { damage?.Add(new Jfs2Damage(DamageKind.UnexpectedBlock, offset, "A Schema block did not parse and was ignored.")); return damage != null; }
	}

	private void Accumulate(Dictionary<uint, ScanTrack> tracks, RecordChunk chunk)
	{
		foreach (RecordEntry e in chunk.Records)
		{
			// Snapshots and track 0 do not open, extend or close tracks.
			if (e.IsSnapshot || e.Track == 0) continue;
			// Every record here has a bound kind, because chunks are decoded against
			// Kinds.ContainsKey.
			string name = Kinds[e.Kind].Name;
			if (name == Jfs2.TrackOpenKind)
			{
				// Only a track-open starts a track; records for tracks never opened are ignored,
				// and a second open does not reset one.
				tracks.TryAdd(e.Track, new ScanTrack { First = e.Time, Last = e.Time, Open = true });
				continue;
			}
			if (!tracks.TryGetValue(e.Track, out ScanTrack t)) continue;
			if (e.Time > t.Last) t.Last = e.Time;
			if (name == Jfs2.TrackCloseKind) t.Open = false;
		}
	}

	private static List<TrackInfo> ToTrackInfos(Dictionary<uint, ScanTrack> tracks) =>
		tracks.OrderBy(kv => kv.Key).Select(kv => new TrackInfo(kv.Key, kv.Value.First, kv.Value.Last, "", "") { IsOpen = kv.Value.Open }).ToList();

	private sealed class ScanTrack { public long First; public long Last; public bool Open; }
}
