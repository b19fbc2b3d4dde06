/*
 * Round-trips one value through each V1 codec, for position, identity, variable sync and events,
 * and checks that decoding gives back an equal value. Each test then cuts the encoded body by one
 * byte and expects Decode to throw FormatException. Position and event bodies have a fixed size
 * that Encode must report; identity and variable bodies are decoded over exactly the length Encode
 * returned.
 */
using JoinFS.Net;
using JoinFS.Net.Jfp2.Codecs;
using Xunit;

namespace JoinFS.Tests.Recording;

public class CodecTests
{
    [Fact]
    public void PositionRoundTripsAndRefusesAShortBody()
    {
        var codec = new PositionV1Codec();
        var value = new PositionUpdate
        {
            ObjectId = 7, NetTime = 1.5, Latitude = 0.7, Longitude = -2.1, Altitude = 1234.5, Pitch = 0.1f, Bank = -0.2f, Heading = 3f,
            VelocityX = 1, VelocityY = 2, VelocityZ = 3, AngularVelocityX = 4, AngularVelocityY = 5, AngularVelocityZ = 6,
            AccelerationX = 7, AccelerationY = 8, AccelerationZ = 9, Rudder = -0.5f, Elevator = 0.25f, Aileron = 1f, BrakeLeft = 0.75f,
            BrakeRight = -1f, StaticCgToGround = 2.5f, Elevation = 120f, StateFlags = PositionStateFlags.SkipDynamics,
        };
        // The position body is expected to be exactly 103 bytes, the value Encode must return.
        var body = new byte[103];
        Assert.Equal(103, codec.Encode(ref value, body));
        Assert.Equal(value, codec.Decode(body));
        // The range slice copies all but the last byte, which must be rejected as too short.
        Assert.Throws<FormatException>(() => codec.Decode(body[..102]));
    }

    [Fact]
    public void IdentityRoundTripsAndRefusesAShortBody()
    {
        var codec = new IdentityV1Codec();
        var value = new IdentityUpdate
        {
            ObjectId = 3, IsAircraft = true, IsPlane = false, Callsign = "ÄB12", Model = "Airliner", Livery = "Blue", IcaoType = "A320",
            IcaoAirline = "XYZ", Registration = "G-ABCD", FlightNumber = "123", ClassCode = "jet", Wtc = "M", TypeRole = 4,
        };
        // The buffer only needs to be large enough; the used length comes back from Encode.
        var body = new byte[656];
        var length = codec.Encode(ref value, body);
        Assert.Equal(value, codec.Decode(body.AsSpan(0, length)));
        Assert.Throws<FormatException>(() => codec.Decode(body[..(length - 1)]));
    }

    [Fact]
    public void VariablesRoundTripAndRefuseAShortBody()
    {
        var codec = new VariableSyncV1Codec();
        var value = new VariableSyncUpdate
        {
            ObjectId = 5,
            Entries =
            [
                new() { Vuid = 1, Kind = VariableKind.Integer, IntValue = -9 },
                new() { Vuid = 2, Kind = VariableKind.Float, FloatValue = 1.5f },
                new() { Vuid = 3, Kind = VariableKind.Text, StringValue = "flaps ½" },
            ],
        };
        var body = new byte[67070];
        var length = codec.Encode(ref value, body);
        var decoded = codec.Decode(body.AsSpan(0, length));
        Assert.Equal(5u, decoded.ObjectId);
        // Entries are compared on their own so Assert.Equal checks them element by element rather
        // than through the update's own equality.
        Assert.Equal(value.Entries, decoded.Entries!);
        Assert.Throws<FormatException>(() => codec.Decode(body[..(length - 1)]));
    }

    [Fact]
    public void EventRoundTripsAndRefusesAShortBody()
    {
        var codec = new EventV1Codec();
        // Data at uint.MaxValue checks that the full unsigned range survives the round trip.
        var value = new EventUpdate { ObjectId = 1, EventId = 0x11000, Data = uint.MaxValue };
        var body = new byte[12];
        Assert.Equal(12, codec.Encode(ref value, body));
        Assert.Equal(value, codec.Decode(body));
        Assert.Throws<FormatException>(() => codec.Decode(body[..11]));
    }
}
