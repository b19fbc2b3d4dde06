using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JoinFS.Net;

namespace JoinFS.Recording
{
    /// <summary>
    /// Writes a captured <see cref="SceneTrack"/> collection as a JFS2 file.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>The capture's own track ids are not kept.</b> The scene's tracks are given new ids,
    /// 1..N, in the order they are written.
    /// </para>
    /// </remarks>
    public static class Jfs2SceneWriter
    {
        /// <summary>
        /// Writes <paramref name="tracks"/> to <paramref name="path"/>. The file is removed if the write fails,
        /// so a failed write does not leave a half file behind. Only tracks with position frames are written;
        /// one without them is not an aircraft.
        /// </summary>
        public static Result Write(string path, IReadOnlyList<SceneTrack> tracks, string app,
            DateTime startUtc, Action<string>? log, Func<uint, string?>? variableName = null)
        {
            // A capture names one simulator for the whole file, taken from the tracks written; mixed
            // or unknown simulators give an empty name, and a null one counts as empty.
            var simulators = tracks.Where(track => track.Frames.Exists(IsPosition))
                .Select(track => track.Simulator ?? "").Distinct().ToList();
            var capture = Jfs2Capture.Create(path, app, simulators.Count == 1 ? simulators[0] : "",
                startUtc, log ?? (_ => { }));
            try
            {
                // Finish runs only after every record is written, and a failure reported through
                // Failed is turned into an exception so the cleanup below deletes the file.
                var result = Write(capture, tracks, app);
                capture.Finish(variableName);
                if (capture.Failed)
                {
                    throw new InvalidOperationException("The JFS2 file could not be written; see the log.");
                }
                return result;
            }
            catch
            {
                // The capture is disposed before the delete so the file is no longer held open; an
                // IOException on delete is swallowed so the original failure is rethrown.
                capture.Dispose();
                try { File.Delete(path); } catch (IOException) { }
                throw;
            }
        }

        private static Result Write(Jfs2Capture capture, IReadOnlyList<SceneTrack> scene, string app)
        {
            var tracks = new List<SceneTrack>();
            foreach (var track in scene)
            {
                // A track with no position frame is dropped here, so it also takes no id: ids
                // count only the kept tracks.
                if (track.Frames.Exists(IsPosition))
                {
                    tracks.Add(track);
                }
            }

            // One time-ordered run of records over all tracks.
            var order = new List<(double Time, int Track, int Frame)>();
            for (int i = 0; i < tracks.Count; i++)
            {
                var frames = tracks[i].Frames;
                // Indexed loop: the record's frame is found by position, so the tuple must carry it.
                for (int j = 0; j < frames.Count; j++)
                {
                    order.Add((frames[j].Time, i, j));
                }
            }
            // Ties on time go to the lower track index, then the earlier frame, so the order is
            // fixed for equal times and a track's own frames keep their stored order.
            order.Sort((a, b) =>
            {
                int cmp = a.Time.CompareTo(b.Time);
                return cmp != 0 ? cmp : a.Track.CompareTo(b.Track) != 0
                    ? a.Track.CompareTo(b.Track) : a.Frame.CompareTo(b.Frame);
            });

            var opened = new bool[tracks.Count];
            int written = 0;
            foreach (var (time, trackIndex, frameIndex) in order)
            {
                var track = tracks[trackIndex];
                // Re-issued 1..N: see the type comment.
                uint id = (uint)(trackIndex + 1);
                // A track is opened at its first record in time order, so its open time is its
                // earliest frame's time.
                if (!opened[trackIndex])
                {
                    opened[trackIndex] = true;
                    string source = string.IsNullOrEmpty(track.SourceApp) ? app : track.SourceApp;
                    capture.OpenTrack(id, time, track.Owner, track.Nickname ?? "", source,
                        track.Simulator ?? "", track.Identity);
                }

                switch (track.Frames[frameIndex])
                {
                    case ScenePositionFrame aircraft:
                        var position = aircraft.Position;
                        capture.Position(id, time, ref position);
                        break;
                    case SceneObjectPositionFrame solid:
                        var objectPosition = solid.Position;
                        capture.ObjectPosition(id, time, ref objectPosition);
                        break;
                    case SceneEventFrame simEvent:
                        capture.Event(id, time, simEvent.EventId, simEvent.Data);
                        break;
                    case SceneVariablesFrame variables:
                        var (integers, floats, strings) = variables.ByKind();
                        capture.Variables(id, time, integers, floats, strings);
                        break;
                    case SceneIdentityFrame identity:
                        capture.Identity(id, time, identity.Identity);
                        break;
                    // An unknown frame kind is skipped and not counted in Frames.
                    default:
                        continue;
                }

                written++;
            }

            return new Result(tracks.Count, written);
        }

        private static bool IsPosition(SceneFrame frame) =>
            frame is ScenePositionFrame or SceneObjectPositionFrame;

        /// <summary>What was written.</summary>
        /// <param name="Tracks">Aircraft written.</param>
        /// <param name="Frames">Frames written.</param>
        public sealed record Result(int Tracks, int Frames);
    }
}
