namespace JoinFS.Net;

// The messenger message bodies. Mutable structs: a receiver edits its copy and passes it on by ref.

/// <summary>Who an object is and what it looks like.</summary>
public struct IdentityUpdate
{
    public uint ObjectId;
    public bool IsAircraft;
    public bool IsPlane;
    public string Callsign;
    public string Model;
    public string Livery;
    public string IcaoType;
    public string IcaoAirline;
    public string Registration;
    public string FlightNumber;
    public string ClassCode;
    public string Wtc;
    public byte TypeRole;

    /// <summary>True when every field equals the other's (texts compared ordinally).</summary>
    public readonly bool SameAs(ref IdentityUpdate other) =>
        ObjectId == other.ObjectId && IsAircraft == other.IsAircraft && IsPlane == other.IsPlane
        && Callsign == other.Callsign && Model == other.Model && Livery == other.Livery
        && IcaoType == other.IcaoType && IcaoAirline == other.IcaoAirline && Registration == other.Registration
        && FlightNumber == other.FlightNumber && ClassCode == other.ClassCode && Wtc == other.Wtc
        && TypeRole == other.TypeRole;
}

[Flags]
public enum PositionStateFlags : byte
{
    None = 0,
    GroundedHeight = 1,
    SkipDynamics = 2,
}

/// <summary>An aircraft's position, motion and controls at <see cref="NetTime"/> (seconds).</summary>
public struct PositionUpdate
{
    public uint ObjectId;
    public double NetTime;
    public double Latitude;
    public double Longitude;
    public double Altitude;
    public float Pitch;
    public float Bank;
    public float Heading;
    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;
    public float AngularVelocityX;
    public float AngularVelocityY;
    public float AngularVelocityZ;
    public float AccelerationX;
    public float AccelerationY;
    public float AccelerationZ;
    public float Rudder;
    public float Elevator;
    public float Aileron;
    public float BrakeLeft;
    public float BrakeRight;
    public float StaticCgToGround;
    public float Elevation;
    public PositionStateFlags StateFlags;
}

/// <summary>A solid (non-aircraft) object's position and motion at <see cref="NetTime"/> (seconds).</summary>
public struct ObjectPositionUpdate
{
    public uint ObjectId;
    public double NetTime;
    public double Latitude;
    public double Longitude;
    public double Altitude;
    public float Pitch;
    public float Bank;
    public float Heading;
    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;
    public float AngularVelocityX;
    public float AngularVelocityY;
    public float AngularVelocityZ;
    public float AccelerationX;
    public float AccelerationY;
    public float AccelerationZ;
    public float Height;
    public PositionStateFlags StateFlags;
}

public enum VariableKind : byte
{
    Integer,
    Float,
    Text,
}

/// <summary>One synchronised variable: the value field that matches <see cref="Kind"/> holds it.</summary>
public struct VariableEntry
{
    public uint Vuid;
    public VariableKind Kind;
    public int IntValue;
    public float FloatValue;
    public string? StringValue;
}

/// <summary>An object's changed variables.</summary>
public struct VariableSyncUpdate
{
    public uint ObjectId;
    public List<VariableEntry>? Entries;
}

/// <summary>A simulator event on an object, with its data.</summary>
public struct EventUpdate
{
    public uint ObjectId;
    public uint EventId;
    public uint Data;
}
