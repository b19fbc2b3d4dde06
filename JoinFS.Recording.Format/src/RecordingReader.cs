using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

/// <summary>
/// A seekable view over a JFS2 file: the recovered structure, plus random access to decode any
/// chunk's records. Chunks are decoded only when asked for.
/// </summary>
public sealed class RecordingReader : IDisposable
{
	private readonly Stream _stream;
	private readonly bool _leaveOpen;
	private readonly RecordingModel _model;

	private RecordingReader(Stream stream, bool leaveOpen, RecordingModel model)
	{
		_stream = stream;
		_leaveOpen = leaveOpen;
		_model = model;
	}

	public static RecordingReader Open(string path)
	{
		// Shares read-write and delete so a recording still being written can be read.
		FileStream fs = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		try { return Open(fs, leaveOpen: false); }
		catch { fs.Dispose(); throw; }
	}

	public static RecordingReader Open(Stream stream, bool leaveOpen = true) => new(stream, leaveOpen, RecordingModel.Load(stream));

	public RecordingHeader Header => _model.Header;

	/// <summary>True for a cleanly finished file, false if it was recovered from a crash.</summary>
	public bool IsFinished => _model.IsFinished;

	public IReadOnlyList<Jfs2Damage> Damage => _model.Damage;
	public IReadOnlyList<ChunkInfo> Chunks => _model.Chunks;
	public IReadOnlyList<TrackInfo> Tracks => _model.Tracks;
	public IReadOnlyCollection<KindBinding> Kinds => _model.Kinds.Values;
	public IReadOnlyList<Attachment> Attachments => _model.Attachments;

	public KindBinding? GetKind(uint id) => _model.Kinds.GetValueOrDefault(id);

	public uint? FindKind(string name, byte version)
	{
		foreach (KindBinding k in _model.Kinds.Values)
			if (k.Name == name && k.Version == version) return k.Id;
		return null;
	}

	/// <summary>The last attachment with the given name.</summary>
	public Attachment? GetAttachment(string name) => _model.Attachments.LastOrDefault(a => a.Name == name);

	/// <summary>
	/// The latest keyframe chunk that starts at or before the given time, the first keyframe chunk
	/// if none does, or -1 if there is no keyframe chunk.
	/// </summary>
	public int FindKeyframeChunk(long time)
	{
		int result = -1;
		for (int i = 0; i < _model.Chunks.Count; i++)
		{
			ChunkInfo c = _model.Chunks[i];
			if (!c.IsKeyframe) continue;
			// Chunks are taken to be in time order: the loop stops at the first keyframe after the
			// time, and the first keyframe is kept even if it starts later.
			if (result < 0 || c.TMin <= time) result = i; else break;
		}
		return result;
	}

	public bool TryReadChunk(int index, out RecordChunk? chunk)
	{
		chunk = null;
		ChunkInfo info = _model.Chunks[index];
		BlockStatus st = BlockCodec.Read(_stream, info.Offset, _stream.Length, out Block blk);
		if (st != BlockStatus.Ok)
		{
			// Read failures are added to the shared damage list, so it can grow after opening.
			_model.Damage.Add(new Jfs2Damage(st == BlockStatus.CrcFail ? DamageKind.BlockCrc : DamageKind.BlockTruncated, info.Offset, "A chunk could not be read."));
			return false;
		}
		if ((BlockType)blk.Type != BlockType.Chunk)
		{
			_model.Damage.Add(new Jfs2Damage(DamageKind.UnexpectedBlock, info.Offset, "The Index points at a block that is not a chunk."));
			return false;
		}
		// A chunk following a gap is decoded the same way the recovery scan decoded it.
		chunk = ChunkCodec.Decode(blk, info.Offset, index, _model.Kinds.ContainsKey, _model.Damage, info.PrecededByGap);
		return chunk != null;
	}

	/// <summary>
	/// A caller-owned stream is left open when leaveOpen is true.
	/// </summary>
	public void Dispose() { if (!_leaveOpen) _stream.Dispose(); }
}

/// <summary>What was done by a repair, for the caller to report.</summary>
public sealed record RepairResult(bool WasFinished, long BytesDropped, int TracksClosed, int Chunks, IReadOnlyList<Jfs2Damage> Damage);
