/*
 * Splits and shrinks Unity `Rect`s for immediate-mode GUI layout. `HSplit` and `VSplit` pass their
 * slice list to `CalcSlices`, which turns it in place into end coordinates along one axis;
 * consecutive ends then become the returned rects. In a slice list, positive entries are fixed
 * sizes and non-positive entries are weights sharing what space is left. `Pad` and `Center` read a
 * negative size as a fraction of the rect.
 */
using UnityEngine;
using System.Linq;

public static class Layout
{
    /// <summary>
    /// Leftover space is split among the non-positive entries in proportion to their magnitude. For
    /// span 0..300 and {100, -1, -2}: positives 100, negatives -3, unit -66.67, so the ends are
    /// 100, 166.67 and 300.
    /// </summary>
    static void CalcSlices(float[] slices, float begin, float end)
    {
        float positives = 0.0f;
        float negatives = 0.0f;
        foreach (float i in slices)
        {
            if (i > 0)
            {
                positives += i;
            }
            else
            {
                negatives += i;
            }
        }
        // `unit` is negative because `negatives` is, so `a * unit` below is a positive length; the
        // `Max` turns an overfull span into zero space for weighted slices.
        float unit = Mathf.Max(0, (end - begin) - positives) / negatives;
        for (int i = 0; i < slices.Length; ++i)
        {
            float a = slices[i];
            begin += (a > 0 ? a : (a * unit));
            // Overwrites the caller's array; clamping to `end` gives later slices zero size once
            // fixed sizes overrun the span.
            slices[i] = Mathf.Min(begin, end);
        }
    }
    
    public static Rect[] HSplit(this Rect rect, params float[] slices)
    {
        CalcSlices(slices, rect.xMin, rect.xMax);
        Rect[] ret = new Rect[slices.Length];
        float start = rect.xMin;
        for (int i = 0; i < slices.Length; ++i)
        {
            // Width is this slice's end minus the previous end, so the rects tile the span without
            // gaps.
            ret[i] = new Rect(start, rect.y, slices[i] - start, rect.height);
            start = slices[i];
        }
        return ret;
    }

    public static Rect[] VSplit(this Rect rect, params float[] slices)
    {
        CalcSlices(slices, rect.yMin, rect.yMax);
        Rect[] ret = new Rect[slices.Length];
        float start = rect.yMin;
        for (int i = 0; i < slices.Length; ++i)
        {
            ret[i] = new Rect(rect.x, start, rect.width, slices[i] - start);
            start = slices[i];
        }
        return ret;
    }

    public static Rect[] HSplitEq(this Rect rect, int count, float spacing = -1)
    {
        // The default spacing of -1 gives every slice equal weight; a positive spacing gives every
        // slice that fixed size instead.
        float[] slices = new float[count];
        for (int i = 0; i < count; ++i)
        {
            slices[i] = spacing;
        }
        return rect.HSplit(slices);
    }
    
    public static Rect[] VSplitEq(this Rect rect, int count, float spacing = -1)
    {
        float[] slices = new float[count];
        for (int i = 0; i < count; ++i)
        {
            slices[i] = spacing;
        }
        return rect.VSplit(slices);
    }

    public static Rect Pad(this Rect rect, float bw, float bh)
    {
        if (bw < 0)
        {
            // A negative border is a fraction of the size: -0.25 on width 800 becomes 200 on each
            // side, leaving 400.
            bw *= -rect.width;
        }
        if (bh < 0)
        {
            bh *= -rect.height;
        }
        return new Rect(rect.x + bw, rect.y + bh, rect.width - bw - bw, rect.height - bh - bh);
    }

    public static Rect Center(this Rect rect, float w, float h)
    {
        if (w < 0)
        {
            w *= -rect.width;
        }
        if (h < 0)
        {
            h *= -rect.height;
        }
        // Centres a w by h rect, with negative sizes read as fractions as in `Pad`.
        return new Rect(rect.x + (rect.width - w) / 2, rect.y + (rect.height - h) / 2, w, h);
    }
}
