using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

/// <summary>
/// Brings a recording whose writer never ran cleanly back to the state a finished one is in.
/// </summary>
/// <remarks>
/// The repair resumes a writer on what is there and finishes it.
/// </remarks>
public static class RecordingRepair
{
	/// <summary>Repairs a recording in place. Idempotent: a finished file is left untouched.</summary>
	public static RepairResult Repair(string path)
	{
		using FileStream fs = new(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
		return Repair(fs);
	}

	public static RepairResult Repair(Stream stream)
	{
		RecordingModel model = RecordingModel.Load(stream);
		// A finished file is reported and left unchanged.
		if (model.IsFinished) return new RepairResult(true, 0, 0, model.Chunks.Count, model.Damage);

		// Bytes past the last valid block, such as a torn block or a stale Index, are counted as
		// dropped by the repair.
		long dropped = stream.Length - model.ValidEnd;
		// Open tracks are counted before the writer finishes, which closes them.
		int open = model.Tracks.Count(t => t.IsOpen);

		using RecordingWriter w = RecordingWriter.Resume(stream, model, null);
		w.Finish();
		return new RepairResult(false, dropped, open, w.ChunkCount, model.Damage);
	}
}
