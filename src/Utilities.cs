/*
 * Shared helpers for timed animation, wrapping indices and screen-sized rectangles, plus the
 * P/Invoke bindings that USBIO uses to reach the native I/O library.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

public static class Utilities
{
    /// <summary>
    /// Each MoveNext calls action with elapsed time over duration, capped at 1; the sequence ends
    /// right after the call with 1, so the end state is applied even when a frame overshoots.
    /// </summary>
    public static IEnumerator<YieldInstruction> Animate(float duration, Action<float> action)
    {
        var startTime = Time.time;

        while (true)
        {
            var progress = Mathf.Min((Time.time - startTime) / duration, 1);
            action(progress);

            if (progress == 1) { break; }
            yield return null;
        }
    }

    public static int Repeat(int val, int range)
    {
         // A modulo that wraps negatives upward: Repeat(-1, 9) is 9-1-0 = 8 and Repeat(-10, 9) is
         // 9-1-0 = 8, where % alone would give -1.
         return   val >= 0 ? val % range : range - 1 - (-val - 1) % range;
    }

    public static Rect ViewportRect(float x, float y, float width, float height)
    {
        // Negative values are absolute pixels and others are screen fractions; the result is
        // centred on (x, y), so (0.5, 0.5, -200, -100) on 800x600 gives a 200x100 rect at (300,
        // 250).
        x = x < 0 ? -x : Screen.width * x;
        y = y < 0 ? -y : Screen.height * y;
        width = width < 0 ? -width : Screen.width * width;
        height = height < 0 ? -height : Screen.height * height;
        return new Rect(x - width * 0.5f, y - height * 0.5f, width, height);
    }
}


internal static class USBIONative
{
    [DllImport("SuperengineNative", EntryPoint = "native_init")]
    public static extern bool native_init();

    [DllImport("SuperengineNative", EntryPoint = "native_shutdown")]
    public static extern void native_shutdown();

    [DllImport("SuperengineNative", EntryPoint = "io_tick")]
    public static extern bool io_tick();

    [DllImport("SuperengineNative", EntryPoint = "io_get_msg")]
    public static extern int io_get_msg();

    [DllImport("SuperengineNative", EntryPoint = "io_set_light")]
    public static extern int io_set_light(byte player, bool light1, bool light2);

    [DllImport("SuperengineNative", EntryPoint = "io_return_coin")]
    public static extern int io_return_coin(byte player, int number);

    [DllImport("SuperengineNative", EntryPoint = "io_return_ticket")]
    public static extern int io_return_ticket(byte player, int number);

    [DllImport("SuperengineNative", EntryPoint = "check_lose_power")]
    public static extern bool check_lose_power();
}
