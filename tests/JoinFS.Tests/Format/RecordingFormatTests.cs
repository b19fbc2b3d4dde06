using System.Buffers.Binary;
using JoinFS.Recording.Format;
using Xunit;

namespace JoinFS.Tests.Format;

public class RecordingFormatTests
{
    static readonly RecordingHeader Head = new() { StartUtcMicroseconds = 1_500_000, Metadata = [new("sim", "test")] };

    static byte[] B(byte v) => Enumerable.Repeat(v, 64).ToArray();

    // Two tracks, an attachment, a keyframe chunk with a snapshot; Finish adds a chunk closing both tracks.
    static byte[] Sample(RecordingWriterOptions? options = null)
    {
        MemoryStream ms = new();
        using (RecordingWriter w = RecordingWriter.Create(ms, Head, options, leaveOpen: true))
        {
            uint open = w.BindKind("track-open", 1), pos = w.BindKind("pos", 1);
            w.Add(open, 1, 0, B(10));
            w.Add(open, 2, 0, B(11));
            w.Add(pos, 1, 100, B(12));
            w.Add(pos, 2, 200, B(13));
            w.SetTrackLabel(1, "ABC1", "B738");
            w.SetTrackLabel(2, "XYZ2", "A320");
            w.AddAttachment("plan", "text/plain", "hello"u8);
            w.StartKeyframeChunk();
            w.AddSnapshot(pos, 1, 1000, B(9));
            w.Add(pos, 1, 1000, B(14));
            w.Add(pos, 2, 1100, B(15));
            w.EndChunk();
            w.Add(pos, 1, 2000, B(16));
            w.Finish();
        }
        return ms.ToArray();
    }

    static RecordingReader Open(byte[] file) => RecordingReader.Open(new MemoryStream(file), leaveOpen: false);

    // The sample with its Index and footer gone and the closing chunk torn 10 bytes in.
    static byte[] CutOff(byte[] file)
    {
        using RecordingReader r = Open(file);
        return file[..(int)(r.Chunks[3].Offset + 10)];
    }

    static string Records(RecordingReader r, int chunk)
    {
        Assert.True(r.TryReadChunk(chunk, out RecordChunk? c));
        return string.Join(" ", c!.Records.Select(e =>
            $"{e.Kind}:{e.Track}@{e.Time}#{(e.Body.IsEmpty ? "" : e.Body.Span[0])}x{e.Body.Length}{(e.IsSnapshot ? "s" : "")}"));
    }

    // Recomputes the CRC of the block starting at `at` after a test changed its bytes.
    static void Reseal(byte[] f, int at)
    {
        int len = BinaryPrimitives.ReadInt32LittleEndian(f.AsSpan(at + 1));
        BinaryPrimitives.WriteUInt32LittleEndian(f.AsSpan(at + 5 + len), Crc32.Compute(f.AsSpan(at, 5 + len)));
    }

    [Theory]
    [InlineData(ChunkCompression.None, false)]
    [InlineData(ChunkCompression.Deflate, true)]
    public void FinishedRecordingReadsBack(ChunkCompression compression, bool writerThread)
    {
        byte[] file = Sample(new RecordingWriterOptions { Compression = compression, WriterThread = writerThread });
        if (compression == ChunkCompression.Deflate) Assert.True(file.Length < Sample().Length);

        using RecordingReader r = Open(file);

        Assert.True(r.IsFinished);
        Assert.Empty(r.Damage);
        Assert.Equal(1_500_000, r.Header.StartUtcMicroseconds);
        Assert.Equal("test", r.Header.GetMetadata("sim"));
        Assert.Equal(["1 track-open v1", "2 pos v1", "3 track-close v1"], r.Kinds.OrderBy(k => k.Id).Select(k => $"{k.Id} {k.Name} v{k.Version}"));
        Assert.Equal(2u, r.FindKind("pos", 1));
        Assert.Equal([true, true, false, false], r.Chunks.Select(c => c.IsKeyframe));
        Assert.Equal(1, r.FindKeyframeChunk(1500));
        Assert.Equal(
            [new TrackInfo(1, 0, 2000, "ABC1", "B738"), new TrackInfo(2, 0, 2000, "XYZ2", "A320")],
            r.Tracks);
        Assert.Equal("hello"u8.ToArray(), r.GetAttachment("plan")!.Bytes);
        Assert.Equal("text/plain", r.GetAttachment("plan")!.MediaType);
        Assert.Equal("1:1@0#10x64 1:2@0#11x64 2:1@100#12x64 2:2@200#13x64", Records(r, 0));
        Assert.Equal("2:1@1000#9x64s 2:1@1000#14x64 2:2@1100#15x64", Records(r, 1));
        Assert.Equal("2:1@2000#16x64", Records(r, 2));
        Assert.Equal("3:1@2000#x0 3:2@2000#x0", Records(r, 3));
    }

    [Fact]
    public void CutOffRecordingIsRecoveredByTheScan()
    {
        using RecordingReader r = Open(CutOff(Sample()));

        Assert.False(r.IsFinished);
        Assert.Empty(r.Damage);
        Assert.Equal(3, r.Chunks.Count);
        Assert.Equal("2:1@2000#16x64", Records(r, 2));
        Assert.Equal([new TrackInfo(1, 0, 2000, "", "") { IsOpen = true }, new TrackInfo(2, 0, 1100, "", "") { IsOpen = true }], r.Tracks);
        Assert.Equal("plan", Assert.Single(r.Attachments).Name);
    }

    [Fact]
    public void DamagedFooterFallsBackToTheScan()
    {
        byte[] file = Sample();
        file[^10] ^= 0xFF;   // the CRC of the index offset

        using RecordingReader r = Open(file);

        Assert.False(r.IsFinished);
        Assert.Equal(4, r.Chunks.Count);
        Assert.All(r.Tracks, t => Assert.False(t.IsOpen));
    }

    [Fact]
    public void FlippedByteIsListedInDamageAndSkipped()
    {
        byte[] cut = CutOff(Sample());
        long damaged;
        using (RecordingReader whole = Open(Sample())) damaged = whole.Chunks[1].Offset;
        cut[damaged + 20] ^= 0xFF;

        using (RecordingReader r = Open(cut))
        {
            Jfs2Damage d = Assert.Single(r.Damage);
            Assert.Equal((DamageKind.BlockCrc, damaged), (d.Kind, d.Offset));
            Assert.Equal(2, r.Chunks.Count);
            Assert.True(r.Chunks[1].PrecededByGap);
            Assert.Equal("2:1@2000#16x64", Records(r, 1));
        }

        // A finished file decodes chunks on demand, so the damage shows when the chunk is read.
        byte[] file = Sample();
        file[damaged + 20] ^= 0xFF;
        using (RecordingReader r = Open(file))
        {
            Assert.True(r.IsFinished);
            Assert.False(r.TryReadChunk(1, out _));
            Assert.Equal(DamageKind.BlockCrc, Assert.Single(r.Damage).Kind);
            Assert.Equal("2:1@2000#16x64", Records(r, 2));
        }
    }

    [Fact]
    public void RepairFinishesACutOffFileAndLeavesAFinishedOneAlone()
    {
        MemoryStream ms = new();
        ms.Write(CutOff(Sample()));

        RepairResult first = RecordingRepair.Repair(ms);

        Assert.Equal((false, 10L, 2, 4), (first.WasFinished, first.BytesDropped, first.TracksClosed, first.Chunks));
        byte[] repaired = ms.ToArray();
        using (RecordingReader r = Open(repaired))
        {
            Assert.True(r.IsFinished);
            Assert.Equal([new TrackInfo(1, 0, 2000, "", ""), new TrackInfo(2, 0, 2000, "", "")], r.Tracks);
            Assert.Equal("3:1@2000#x0 3:2@2000#x0", Records(r, 3));
        }

        RepairResult again = RecordingRepair.Repair(ms);

        Assert.True(again.WasFinished);
        Assert.Equal(repaired, ms.ToArray());
    }

    // The cut-off sample's blocks: Header, two Schemas, Attach, then the chunks.
    [Theory]
    [InlineData(5, 20, 0xFF, false)]  // a byte of the keyframe chunk, which the Index then leaves out
    [InlineData(3, 0, 0x01, true)]    // the Attach block's type, damaged into an Index
    [InlineData(1, 7, 0xFF, true)]    // a byte of the first Schema block
    public void RepairedFileWithADamagedBlockOpensAsFinished(int block, int at, byte flip, bool listed)
    {
        byte[] cut = CutOff(Sample());
        int offset = 8;
        for (int i = 0; i < block; i++) offset += 9 + BinaryPrimitives.ReadInt32LittleEndian(cut.AsSpan(offset + 1));
        cut[offset + at] ^= flip;
        MemoryStream ms = new();
        ms.Write(cut);

        RecordingRepair.Repair(ms);

        byte[] repaired = ms.ToArray();
        using (RecordingReader r = Open(repaired))
        {
            Assert.True(r.IsFinished);
            Assert.Equal(listed ? [(DamageKind.BlockCrc, (long)offset)] : [], r.Damage.Select(d => (d.Kind, d.Offset)));
            Assert.Contains("2:1@2000#16x64", Enumerable.Range(0, r.Chunks.Count).Select(c => Records(r, c)));
        }
        Assert.True(RecordingRepair.Repair(ms).WasFinished);
        Assert.Equal(repaired, ms.ToArray());
    }

    [Fact]
    public void DumpListsTheWholeRecording()
    {
        using RecordingReader r = Open(Sample());
        StringWriter o = new();

        RecordingDump.Write(o, r, includeRecords: true);

        string text = o.ToString();
        foreach (string line in new[]
        {
            "JFS2 edition 1.0, finished", "start 1970-01-01 00:00:01Z", "  sim = test", "  2 pos v1",
            "  1 0..0.002 s ABC1 B738", "  plan (text/plain, 5 bytes)", $"  #1 @{r.Chunks[1].Offset} 0.001..0.0011 s keyframe",
            "    snap t=0.001 track=1 pos/v1 len=64 09090909090909090909090909090909...",
            "         t=0.002 track=2 track-close/v1 len=0 ",
        })
            Assert.Contains(line + Environment.NewLine, text);
    }

    [Theory]
    [InlineData(0, 0x00, Jfs2Failure.NotJfs2)]
    [InlineData(13, 2, Jfs2Failure.UnsupportedMajor)]
    [InlineData(15, 1, Jfs2Failure.UnsupportedFeatures)]
    public void OpenRefusesWhatItCannotRead(int at, byte value, Jfs2Failure reason)
    {
        byte[] file = Sample();
        file[at] = value;   // the magic, or the header's major version or required feature bits
        Reseal(file, 8);

        Assert.Equal(reason, Assert.Throws<Jfs2FormatException>(() => Open(file)).Reason);
    }

    [Fact]
    public void SecondDifferentBindingOfAKindIdIsRefused()
    {
        MemoryStream ms = new();
        long second;
        using (RecordingWriter w = RecordingWriter.Create(ms, Head, leaveOpen: true))
        {
            w.BindKind("a", 1);
            second = w.Position;
            w.BindKind("b", 1);
            w.Finish();
        }
        byte[] file = ms.ToArray();
        file[second + 5] = 1;   // "b" now binds id 1 as well
        Reseal(file, (int)second);

        using RecordingReader r = Open(file);

        Assert.False(r.IsFinished);
        Assert.Equal("a", r.GetKind(1)!.Name);
        Jfs2Damage d = Assert.Single(r.Damage);
        Assert.Equal((DamageKind.UnexpectedBlock, second), (d.Kind, d.Offset));
    }

    [Fact]
    public void WriterRefusesOutOfOrderRecordsAndClosedTracks()
    {
        using RecordingWriter w = RecordingWriter.Create(new MemoryStream(), Head);
        uint open = w.BindKind("track-open", 1), close = w.BindKind("track-close", 1), pos = w.BindKind("pos", 1);
        w.Add(open, 1, 1000, default);
        w.EndChunk();

        Assert.Throws<ArgumentOutOfRangeException>(() => w.Add(pos, 1, 999, default));
        Assert.Throws<InvalidOperationException>(() => w.Add(pos, 2, 1000, default));
        w.Add(close, 1, 1000, default);
        Assert.Throws<InvalidOperationException>(() => w.Add(pos, 1, 1000, default));
    }
}
