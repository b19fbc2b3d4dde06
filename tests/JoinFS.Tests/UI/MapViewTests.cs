/*
 * Checks that MapView.Fit picks the closest zoom at which every marker still fits inside the
 * viewport. The positions returned by Project are placed on screen relative to the returned
 * centre, at 256 × 2^z pixels per unit. The test confirms that all three markers fit at the
 * returned zoom and that at least one falls outside at the next zoom.
 */
using Avalonia;
using JoinFS.UI.Models;
using JoinFS.UI.Views.Controls;
using Xunit;

namespace JoinFS.Tests.UI;

public class MapViewTests
{
    [Fact]
    public void FitShowsEveryMarkerAtTheClosestZoomThatHoldsThem()
    {
        MapMarker[] markers = [new("a", "BAW1", 51.47, -0.45, 90), new("b", "AFR2", 49.0, 2.55, 0), new("c", "DLH3", 50.03, 8.57, 0)];
        var viewport = new Size(600, 400);
        var (centre, zoom) = MapView.Fit(markers, viewport, 10);

        bool AllInside(int z) => markers.All(m =>
        {
            var p = MapView.Project(m.Latitude, m.Longitude);
            // Each zoom step doubles the scale, so going from zoom to zoom + 1 doubles every
            // marker's distance from the viewport centre.
            var scale = 256 * Math.Pow(2, z);
            var x = (p.X - centre.X) * scale + viewport.Width / 2;
            var y = (p.Y - centre.Y) * scale + viewport.Height / 2;
            return x >= 0 && x <= viewport.Width && y >= 0 && y <= viewport.Height;
        });
        Assert.True(AllInside(zoom));
        Assert.False(AllInside(zoom + 1));
    }
}
