using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

internal sealed partial class RecordingModel
{
	/// <summary>
	/// Reads a cleanly finished file through its footer and Index. Returns false, with the model
	/// untouched, whenever anything does not hold, so the caller can fall back to the recovery scan.
	/// </summary>
	private bool TryLoadFinished(Stream s, long length)
	{
		// The footer is the index offset (u64), the CRC-32 of those eight bytes and the end magic.
		long indexEnd = length - Jfs2.FooterLength;
		if (indexEnd < HeaderEnd) return false;
		Span<byte> footer = stackalloc byte[Jfs2.FooterLength];
		if (!BlockCodec.TryReadExactly(s, indexEnd, footer) || !footer[12..].SequenceEqual(Jfs2.EndMagic)) return false;
		if (Crc32.Compute(footer[..8]) != BinaryPrimitives.ReadUInt32LittleEndian(footer[8..12])) return false;
		// An offset past long.MaxValue turns negative here and fails the range check.
		long indexOffset = (long)BinaryPrimitives.ReadUInt64LittleEndian(footer);
		if (indexOffset < HeaderEnd || indexOffset >= indexEnd) return false;

		// The Index block must fill the space between its offset and the footer exactly.
		if (BlockCodec.Read(s, indexOffset, indexEnd, out Block? index) != BlockStatus.Ok
			|| (BlockType)index!.Type != BlockType.Index || indexOffset + index.Size != indexEnd)
			return false;
		List<ChunkInfo> chunks;
		List<TrackInfo> tracks;
		try { (chunks, tracks) = BlockCodec.ParseIndex(index.Body); }
		catch (BodyException) { return false; }

		// The blocks before the Index: Schema and Attach blocks are read, chunks only walked past
		// (the Index lists them and their records are decoded on demand).
		Dictionary<uint, KindBinding> kinds = new();
		List<Attachment> attachments = new();
		List<Jfs2Damage> damage = new();
		long pos = HeaderEnd;
		while (pos < indexOffset)
		{
			if (BlockCodec.PeekHead(s, pos, indexOffset, out byte type, out uint bodyLength) != BlockStatus.Ok) return false;
			switch ((BlockType)type)
			{
				case BlockType.Header:
				case BlockType.Schema:
				case BlockType.Index:
				case BlockType.Attach:
				{
					BlockStatus st = BlockCodec.Read(s, pos, indexOffset, out Block? blk);
					// As in the scan, a block that fails its CRC (a damaged type byte included) is
					// skipped and listed as damage.
					if (st == BlockStatus.CrcFail)
					{
						damage.Add(new Jfs2Damage(DamageKind.BlockCrc, pos, "A block failed its CRC and was skipped."));
						break;
					}
					if (st != BlockStatus.Ok) return false;
					// A second Header or an Index before the last is left to the scan to report.
					if ((BlockType)type is BlockType.Header or BlockType.Index) return false;
					if ((BlockType)type == BlockType.Schema && !TryBind(kinds, blk!.Body, pos, null)) return false;
					if ((BlockType)type == BlockType.Attach)
					{
						try { attachments.Add(BlockCodec.ParseAttach(blk!.Body)); }
						catch (BodyException) { return false; }
					}
					break;
				}
			}
			pos += Jfs2.BlockOverhead + bodyLength;
		}
		foreach (KindBinding k in kinds.Values) Kinds[k.Id] = k;
		Attachments.AddRange(attachments);
		Damage.AddRange(damage);
		Chunks = chunks;
		// An Index without a track list leaves the tracks to be worked out from the chunks.
		if (tracks.Count == 0) RebuildTracks(s);
		else Tracks = tracks;
		IsFinished = true;
		// The Index and footer are not part of the valid end: a resumed writer replaces them.
		ValidEnd = indexOffset;
		return true;
	}
}
