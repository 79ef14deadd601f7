/*
 * Checks the Rect splitting, padding and centring helpers and Utilities.Repeat on fixed numbers.
 * The assembly attribute also makes every test in the assembly run one at a time, so the
 * in-process tests share the static World without overlap.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The pure rules the menus rest on: Layout's splits and Utilities.Repeat.</summary>
public class RulesTests
{
    [Fact]
    public void SplitsGiveFixedSlicesThenShareTheRestByWeight()
    {
        // 100 is a fixed slice, and the remaining 200 is shared by weights 1 and 2: 66.67 and
        // 133.33, starting at y 0, 100 and 166.67.
        var rects = new Rect(0, 0, 100, 300).VSplit(100, -1, -2);
        Assert.Equal(new[] { 0f, 100f, 166.6667f }, new[] { rects[0].y, rects[1].y, rects[2].y }, new FloatComparer());
        Assert.Equal(133.3333f, rects[2].height, 3);
        var cols = new Rect(10, 0, 300, 50).HSplit(200, 200, -1);
        // Fixed widths are clipped to the space left: 200, then 100, then 0 for the weighted
        // slice.
        Assert.Equal(new[] { 200f, 100f, 0f }, new[] { cols[0].width, cols[1].width, cols[2].width }, new FloatComparer());
        var eq = new Rect(0, 0, 90, 10).HSplitEq(3);
        Assert.Equal(new[] { 0f, 30f, 60f }, new[] { eq[0].x, eq[1].x, eq[2].x }, new FloatComparer());
        Assert.Equal(45, new Rect(0, 0, 100, 400).VSplitEq(3, 45)[2].height);
    }

    [Fact]
    public void PadAndCenterTakeNegativeValuesAsFractions()
    {
        // -0.25 takes a quarter of the width, 50, from each side, leaving 100. 10 takes 10 from
        // top and bottom, leaving 80.
        var padded = new Rect(0, 0, 200, 100).Pad(-0.25f, 10);
        Assert.Equal(new[] { 50f, 10f, 100f, 80f }, new[] { padded.x, padded.y, padded.width, padded.height }, new FloatComparer());
        var centred = new Rect(0, 0, 200, 100).Center(-0.5f, 20);
        Assert.Equal(new[] { 50f, 40f, 100f, 20f }, new[] { centred.x, centred.y, centred.width, centred.height }, new FloatComparer());
    }

    [Fact]
    public void RepeatWrapsNegatives()
    {
        Assert.Equal(3, Utilities.Repeat(12, 9));
        Assert.Equal(8, Utilities.Repeat(-1, 9));
        Assert.Equal(7, Utilities.Repeat(-2, 9));
        // Negatives wrap upward: -10 becomes 8, and -9 becomes 0 rather than 9.
        Assert.Equal(8, Utilities.Repeat(-10, 9));
        Assert.Equal(0, Utilities.Repeat(-9, 9));
    }

    class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-3; }
        /// <summary>
        /// Every float hashes alike, so Equals with its 0.001 tolerance alone decides each
        /// comparison.
        /// </summary>
        public int GetHashCode(float f) { return 0; }
    }
}
