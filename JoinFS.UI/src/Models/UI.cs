/*
 * Holds two immutable, value-compared records: peer option flags and a map marker.
 */
namespace JoinFS.UI.Models
{
    public sealed record PeerSettings(bool CockpitEntry, bool HandOverControls, bool MultipleObjects, bool IsSaved, bool IsIgnored);

    public sealed record MapMarker(string Id, string Callsign, double Latitude, double Longitude, int Heading);
}
