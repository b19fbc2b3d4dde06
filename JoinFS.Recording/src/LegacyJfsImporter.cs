using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JoinFS.Net;

namespace JoinFS.Recording
{
    /// <summary>
    /// Imports a recording in the old self-describing format (file version 10022 and later) as a scene.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>The trailing strings' layout cannot be settled from the file.</b> From version 21004 a track's
    /// frames are followed by strings whose order depends on the build that wrote the file (see
    /// <see cref="TailLayout"/>). Both layouts are tried; before version 21004 there are no trailing
    /// strings, so only the first is. When both read the file cleanly, the FS2024 layout is used and the
    /// scene carries a warning saying so.
    /// </para>
    /// </remarks>
    public static class LegacyJfsImporter
    {
        /// <summary>Oldest file version this importer reads.</summary>
        public const short OldestVersion = 10022;

        /// <summary>
        /// An axis value read as a signed 16-bit integer is scaled so 16384 reads as 1.0, e.g.
        /// -8192 reads as -0.5.
        /// </summary>
        private const float AxisScale = 1f / 0x4000; // 4000 hex = 16384

        /// <summary>
        /// These byte values are read straight from the file, so they must not be renumbered.
        /// </summary>
        private enum FrameKind : byte
        {
            ObjectPosition = 0,
            AircraftPosition = 1,
            SimEvent = 10,
            IntegerVariables = 11,
            FloatVariables = 12,
            String8Variables = 13,
        }

        /// <summary>
        /// Which of the two possible layouts of the trailing strings to read (the file does not say):
        /// <see cref="Fs2024"/> for an FS2024 build's files, <see cref="Other"/> for every other build.
        /// </summary>
        public enum TailLayout
        {
            /// <summary>Livery from version 21004, then ICAO type and airline from version 21005.</summary>
            Fs2024 = 0,
            /// <summary>ICAO type, then ICAO airline, from version 21004; no livery.</summary>
            Other = 1,
        }

        /// <summary>Result of an import: the scene, the file's version and the layout that read it.</summary>
        /// <param name="Scene">The recording as a scene.</param>
        /// <param name="Version">The file's own version number.</param>
        /// <param name="Layout">The layout that read the file.</param>
        public sealed record Result(Jfs2Scene Scene, short Version, TailLayout Layout);

        /// <summary>
        /// Reads a recording from a stream. The file holds no clock, so the scene starts at
        /// <paramref name="endedUtc"/> less the last frame's time; without it the scene starts at the Unix epoch.
        /// </summary>
        public static Result Read(Stream stream, DateTime? endedUtc = null)
        {
            // The whole stream is buffered because each layout is parsed from the start of the
            // same bytes.
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] bytes = memory.ToArray();
            if (bytes.Length < 2)
            {
                throw new InvalidDataException("This is not a JoinFS recording: the file is empty.");
            }
            // The version is the first two bytes, little-endian as BitConverter reads it on the
            // usual platforms.
            short version = BitConverter.ToInt16(bytes, 0);
            if (version < OldestVersion)
            {
                throw new InvalidDataException($"This recording is from version {version}, which is older than JoinFS reads ({OldestVersion}).");
            }

            List<SceneTrack>? tracks = null;
            TailLayout layout = TailLayout.Fs2024;
            bool agrees = false;
            var failures = new List<string>();
            // Fs2024 is tried first, so when both layouts parse it is the one kept.
            foreach (var candidate in new[] { TailLayout.Fs2024, TailLayout.Other })
            {
                // Before 21004 the two layouts read the same bytes, so a second parse would add
                // nothing and would wrongly set the warning.
                if (candidate == TailLayout.Other && version < 21004)
                {
                    break; // no trailing strings before 21004, so both layouts read alike
                }
                try
                {
                    var result = Parse(bytes, version, candidate);
                    if (tracks is null)
                    {
                        tracks = result;
                        layout = candidate;
                    }
                    else
                    {
                        // The file reads cleanly under this layout too, so the structure does not say
                        // which layout wrote it (see the type comment).
                        agrees = true;
                    }
                }
                catch (Exception exception) when (exception is InvalidDataException or EndOfStreamException
                    or IOException or ArgumentException or FormatException)
                {
                    failures.Add($"{candidate} layout: {exception.Message}");
                }
            }
            if (tracks is null)
            {
                throw new InvalidDataException("This recording cannot be read (" + string.Join("; ", failures) + ").");
            }

            var scene = new Jfs2Scene();
            scene.Tracks.AddRange(tracks);
            if (agrees)
            {
                scene.Warnings.Add("This recording reads correctly with either layout of the trailing strings (an FS2024 build or another one wrote it); the FS2024 layout was used. If the livery, ICAO type and airline look wrong, the file was written by another build.");
            }
            // The warnings are copied into the notes as well, so a reader of either list sees
            // them.
            scene.Notes.AddRange(scene.Warnings);
            // The length is the latest last-frame time over all tracks; an empty track counts as
            // 0. With tracks ending at 120 s and 300 s and endedUtc 12:05:00, the scene starts at
            // 12:00:00.
            double length = tracks.Count == 0 ? 0 : tracks.Max(t => t.Frames.LastOrDefault()?.Time ?? 0);
            scene.Initialise(
                endedUtc is DateTime ended ? ended.AddSeconds(-length) : DateTime.UnixEpoch);
            return new Result(scene, version, layout);
        }

        private static List<SceneTrack> Parse(byte[] bytes, short version, TailLayout layout)
        {
            using var stream = new MemoryStream(bytes);
            using var reader = new BinaryReader(stream);
            reader.ReadInt16(); // version, already read

            var tracks = new List<SceneTrack>();
            var nextId = 1u;
            // The aircraft are listed before the other objects; a file that ends after the aircraft
            // has no other objects.
            int aircraft = ReadCount(reader, "aircraft");
            for (int i = 0; i < aircraft; i++)
            {
                bool plane = reader.ReadBoolean();
                string callsign = reader.ReadString();
                string nickname = reader.ReadString();
                tracks.Add(ReadObject(reader, version, layout, nextId++, true, plane, callsign, nickname));
            }
            // A file that ends right after the aircraft has no object count at all.
            if (stream.Position < stream.Length)
            {
                int others = ReadCount(reader, "object");
                for (int i = 0; i < others; i++)
                {
                    tracks.Add(ReadObject(reader, version, layout, nextId++, false, false, "", ""));
                }
            }
            // Any bytes left over mean this layout misread the file, which is how a wrong layout
            // is rejected.
            if (stream.Position != stream.Length)
            {
                throw new InvalidDataException($"{stream.Length - stream.Position} bytes are left after the last object");
            }
            return tracks;
        }

        private static int ReadCount(BinaryReader reader, string what)
        {
            int count = reader.ReadInt32();
            // Each counted item takes at least one byte, so a count larger than the bytes left
            // cannot be right and is refused before anything is allocated for it.
            if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new InvalidDataException($"the {what} count {count} cannot be right");
            }
            return count;
        }

        /// <summary>
        /// The trailing strings come after the frames, so a wrong layout usually shows up as a read
        /// past the end or leftover bytes in Parse.
        /// </summary>
        private static SceneTrack ReadObject(BinaryReader reader, short version, TailLayout layout, uint id,
            bool isAircraft, bool plane, string callsign, string nickname)
        {
            string model = reader.ReadString();
            byte typeRole = reader.ReadByte();
            int frames = ReadCount(reader, "frame");
            var records = new List<SceneFrame>(frames);
            for (int i = 0; i < frames; i++)
            {
                records.Add(ReadFrame(reader, version));
            }
            // The trailing strings, by layout: FS2024 has the livery from 21004 and the ICAO type and
            // airline from 21005; the other layout has the ICAO type and airline from 21004 and no livery.
            string livery = "";
            string icaoType = "";
            string icaoAirline = "";
            if (layout == TailLayout.Fs2024)
            {
                if (version >= 21004)
                {
                    livery = reader.ReadString();
                }
                if (version >= 21005)
                {
                    icaoType = reader.ReadString();
                    icaoAirline = reader.ReadString();
                }
            }
            else if (version >= 21004)
            {
                icaoType = reader.ReadString();
                icaoAirline = reader.ReadString();
            }

            var track = new SceneTrack
            {
                Id = id,
                Nickname = nickname,
                Identity = new IdentityUpdate
                {
                    ObjectId = id,
                    IsAircraft = isAircraft,
                    IsPlane = isAircraft && plane,
                    Callsign = callsign,
                    Model = model,
                    Livery = livery,
                    IcaoType = icaoType,
                    IcaoAirline = icaoAirline,
                    Registration = "",
                    FlightNumber = "",
                    ClassCode = "",
                    Wtc = "",
                    TypeRole = typeRole,
                },
            };
            // The frames are kept in time order.
            track.Frames.AddRange(records.OrderBy(frame => frame.Time));
            return track;
        }

        private static SceneFrame ReadFrame(BinaryReader reader, short version)
        {
            var kind = (FrameKind)reader.ReadByte();
            double time = reader.ReadDouble();
            // A time outside plus or minus 1e7 seconds is treated as bytes that are not a frame.
            if (double.IsNaN(time) || double.IsInfinity(time) || Math.Abs(time) > 1e7)
            {
                throw new InvalidDataException($"a frame time of {time} cannot be right");
            }
            switch (kind)
            {
                case FrameKind.AircraftPosition:
                    return new ScenePositionFrame(time, ReadAircraftPosition(reader, version));
                case FrameKind.ObjectPosition:
                    return new SceneObjectPositionFrame(time, ReadObjectPosition(reader, version));
                case FrameKind.SimEvent:
                    // The event id is read before the data; C# evaluates the arguments left to
                    // right.
                    return new SceneEventFrame(time, reader.ReadUInt32(), reader.ReadUInt32());
                case FrameKind.IntegerVariables:
                {
                    // A count of zero gives an empty variables frame.
                    ushort count = reader.ReadUInt16();
                    var entries = new List<VariableEntry>(count);
                    for (int i = 0; i < count; i++)
                    {
                        entries.Add(new VariableEntry
                        {
                            Vuid = reader.ReadUInt32(),
                            Kind = VariableKind.Integer,
                            IntValue = reader.ReadInt32(),
                        });
                    }
                    return new SceneVariablesFrame(time, new VariableSyncUpdate { Entries = entries });
                }
                case FrameKind.FloatVariables:
                {
                    ushort count = reader.ReadUInt16();
                    var entries = new List<VariableEntry>(count);
                    for (int i = 0; i < count; i++)
                    {
                        entries.Add(new VariableEntry
                        {
                            Vuid = reader.ReadUInt32(),
                            Kind = VariableKind.Float,
                            FloatValue = reader.ReadSingle(),
                        });
                    }
                    return new SceneVariablesFrame(time, new VariableSyncUpdate { Entries = entries });
                }
                case FrameKind.String8Variables:
                {
                    ushort count = reader.ReadUInt16();
                    var entries = new List<VariableEntry>(count);
                    for (int i = 0; i < count; i++)
                    {
                        entries.Add(new VariableEntry
                        {
                            Vuid = reader.ReadUInt32(),
                            Kind = VariableKind.Text,
                            StringValue = reader.ReadString(),
                        });
                    }
                    return new SceneVariablesFrame(time, new VariableSyncUpdate { Entries = entries });
                }
                default:
                    throw new InvalidDataException($"frame type {(byte)kind} has no known layout");
            }
        }

        private static PositionUpdate ReadAircraftPosition(BinaryReader reader, short version)
        {
            var position = new PositionUpdate
            {
                Latitude = reader.ReadDouble(),
                Longitude = reader.ReadDouble(),
                Altitude = reader.ReadDouble(),
                Pitch = reader.ReadSingle(),
                Bank = reader.ReadSingle(),
                Heading = reader.ReadSingle(),
                VelocityX = reader.ReadSingle(),
                VelocityY = reader.ReadSingle(),
                VelocityZ = reader.ReadSingle(),
                AngularVelocityX = reader.ReadSingle(),
                AngularVelocityY = reader.ReadSingle(),
                AngularVelocityZ = reader.ReadSingle(),
                AccelerationX = reader.ReadSingle(),
                AccelerationY = reader.ReadSingle(),
                AccelerationZ = reader.ReadSingle(),
                Rudder = reader.ReadInt16() * AxisScale,
                Elevator = reader.ReadInt16() * AxisScale,
                Aileron = reader.ReadInt16() * AxisScale,
                BrakeLeft = reader.ReadInt16() * AxisScale,
                BrakeRight = reader.ReadInt16() * AxisScale,
                StaticCgToGround = float.NaN,
            };
            // The check comes before the version-dependent tail so bad bytes are refused as early
            // as possible.
            CheckPosition(position.Latitude, position.Longitude, position.Altitude);
            // Files from version 10023 add elevation and a state byte; older ones leave them at
            // their defaults.
            if (version >= 10023)
            {
                position.Elevation = reader.ReadSingle();
                position.StateFlags = Flags(reader.ReadByte());
            }
            return position;
        }

        private static ObjectPositionUpdate ReadObjectPosition(BinaryReader reader, short version)
        {
            var position = new ObjectPositionUpdate
            {
                Latitude = reader.ReadDouble(),
                Longitude = reader.ReadDouble(),
                Altitude = reader.ReadDouble(),
                Pitch = reader.ReadSingle(),
                Bank = reader.ReadSingle(),
                Heading = reader.ReadSingle(),
                VelocityX = reader.ReadSingle(),
                VelocityY = reader.ReadSingle(),
                VelocityZ = reader.ReadSingle(),
                AngularVelocityX = reader.ReadSingle(),
                AngularVelocityY = reader.ReadSingle(),
                AngularVelocityZ = reader.ReadSingle(),
                AccelerationX = reader.ReadSingle(),
                AccelerationY = reader.ReadSingle(),
                AccelerationZ = reader.ReadSingle(),
            };
            CheckPosition(position.Latitude, position.Longitude, position.Altitude);
            if (version >= 10023)
            {
                position.Height = reader.ReadSingle();
                position.StateFlags = Flags(reader.ReadByte());
            }
            return position;
        }

        /// <summary>
        /// Only bits 1 and 2 are mapped; any other set bit in the byte is dropped.
        /// </summary>
        private static PositionStateFlags Flags(byte flags)
        {
            var value = PositionStateFlags.None;
            if ((flags & 1) != 0)
            {
                value |= PositionStateFlags.GroundedHeight;
            }
            if ((flags & 2) != 0)
            {
                value |= PositionStateFlags.SkipDynamics;
            }
            return value;
        }

        // A value outside these makes the reader throw, so here it is what keeps bytes that are not a
        // file from becoming a track full of nonsense.
        private static void CheckPosition(double latitude, double longitude, double altitude)
        {
            // Latitude and longitude are bounded at 2π, the range of values in radians; the
            // negated form also refuses NaN, since every comparison with NaN is false.
            if (!(Math.Abs(latitude) <= 2 * Math.PI && Math.Abs(longitude) <= 2 * Math.PI) || !(Math.Abs(altitude) <= 1e9))
            {
                throw new InvalidDataException(
                    $"a position of {latitude}, {longitude}, {altitude} cannot be right");
            }
        }
    }
}
