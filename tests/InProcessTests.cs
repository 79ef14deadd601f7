/*
 * Steps the one shared World a frame at a time in this process and checks the USBIO board wrapper,
 * the ObjectPool, and the rotate, sway, particle and text-sorting scripts against it. A native
 * message pushed with stub_queue_msg is read by the wrapper only on the next World.Step, so Board
 * always steps once after queuing.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

/// <summary>
/// The pieces that run without a scene, on frames of the engine stand-in in this process: the I/O
/// board wrapper over the board stand-in, the object pool, and the transform and sorting scripts.
/// </summary>
public class InProcessTests
{
    [DllImport("SuperengineNative")]
    static extern void stub_queue_msg(int msg);

    /// <summary>
    /// Steps until the summed frame time reaches seconds, so it takes seconds over World.frameTime
    /// steps, rounded up; rounding in the float sum can add one step.
    /// </summary>
    static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += World.frameTime) { World.Step(); }
    }

    /// <summary>
    /// Packs type into the low byte, player into the next and key above it: Board(1, 0, 4) queues 1
    /// | 4 &lt;&lt; 16 = 262145, then steps so the wrapper sees it.
    /// </summary>
    static void Board(int type, int player, int key)
    {
        stub_queue_msg(type | player << 8 | key << 16);
        World.Step();
    }

    [Fact]
    public void BoardWrapperReadsButtonsCoinsPayoutsAndVerification()
    {
        USBIO.Open();
        Assert.True(USBIO.IsOpen());
        // Board key 4 is expected to read as key 5 for player 0, down on the frame it arrives and
        // absent under index 4.
        Board(1, 0, 4);
        Assert.True(USBIO.GetKeyDown(0, 5));
        Assert.False(USBIO.GetKey(0, 4));
        // A second type 1 message on a later frame leaves the key held, and its down edge is gone.
        Board(1, 0, 4);
        Assert.False(USBIO.GetKeyDown(0, 5));
        Assert.True(USBIO.GetKey(0, 5));
        Board(2, 0, 4);
        Assert.True(USBIO.GetKeyUp(0, 5));
        Assert.False(USBIO.GetKey(0, 5));
        // Type 3 with key 7 reads as key 6 under player -1 only. One more step clears the down
        // edge but keeps the key held.
        Board(3, 0, 7);
        Assert.True(USBIO.GetKeyDown(-1, 6));
        Assert.False(USBIO.GetKeyDown(0, 6));
        World.Step();
        Assert.False(USBIO.GetKeyDown(-1, 6));
        Assert.True(USBIO.GetKey(-1, 6));

        // Queued without a step, so both coins arrive on one frame: the first read gives 2, the
        // next gives 0 because a read clears the count.
        stub_queue_msg(5 | 1 << 8);
        Board(5, 1, 0);
        Assert.Equal(2, USBIO.GetInsertedCoins(1));
        Assert.Equal(0, USBIO.GetInsertedCoins(1));

        USBIO.SetLight(1, true, false);
        USBIO.EjectTickets(1, 3);
        Frames(0.2f);
        Assert.Equal(3, USBIO.GetEjectedTickets(1));
        Assert.Equal(0, USBIO.GetEjectedTickets(1));
        Frames(5);
        Assert.False(USBIO.GetTicketEjectionError(1));

        Assert.Equal(0, USBIO.GetVerification());
        // A type 15 message sets the verification result from its player field: 1 reads 1, 2 reads
        // -1, and it is 0 before any.
        Board(15, 1, 0);
        Assert.Equal(1, USBIO.GetVerification());
        Board(15, 2, 0);
        Assert.Equal(-1, USBIO.GetVerification());

        // With the board closed, a coin ejection raises its error between 3.9 and 4.1 s; the error
        // reads true once and no coins are counted.
        USBIO.Close();
        Assert.False(USBIO.IsOpen());
        USBIO.SetLight(1, false, false);
        USBIO.EjectCoins(2, 2);
        Frames(3.9f);
        Assert.False(USBIO.GetCoinEjectionError(2));
        Frames(0.2f);
        Assert.True(USBIO.GetCoinEjectionError(2));
        Assert.False(USBIO.GetCoinEjectionError(2));
        Assert.Equal(0, USBIO.GetEjectedCoins(2));
    }

    class Probe : MonoBehaviour
    {
        public int allocated, recycled;
        void OnPoolAllocate() { allocated++; }
        void OnPoolRecycle() { recycled++; }
    }

    [Fact]
    public void PoolReusesRecycledObjectsAndSweepsDestroyedOnes()
    {
        var template = new GameObject("Template", typeof(Probe));
        Assert.False(ObjectPool.IsPooled(template));
        var a = ObjectPool.Allocate(template);
        Assert.Equal("Template(Clone)", a.name);
        Assert.True(ObjectPool.IsPooled(a));
        Assert.False(ObjectPool.IsRecycled(a));
        Assert.Equal(1, a.GetComponent<Probe>().allocated);

        // The second Recycle is ignored: OnPoolRecycle runs once and the template's pool holds one
        // object.
        ObjectPool.Recycle(a);
        ObjectPool.Recycle(a);
        Assert.True(ObjectPool.IsRecycled(a));
        Assert.False(a.activeInHierarchy);
        Assert.Equal(1, a.GetComponent<Probe>().recycled);
        Assert.Equal(1, ObjectPool.Count(template));

        Assert.Same(a, ObjectPool.Allocate(template));
        Assert.True(a.activeInHierarchy);
        Assert.Equal(2, a.GetComponent<Probe>().allocated);
        Assert.Equal(0, ObjectPool.Count(template));

        // Prefill tops the pool up to the number rather than adding, so 3 then 2 leaves 3. Count()
        // with no argument covers every template.
        ObjectPool.Prefill(template, 3);
        ObjectPool.Prefill(template, 2);
        Assert.Equal(3, ObjectPool.Count(template));
        Assert.InRange(ObjectPool.Count(), 3, int.MaxValue);
        Assert.Throws<ArgumentException>(() => ObjectPool.Recycle(new GameObject("Stray")));

        // Loading a scene destroys the allocation, so Unity's bool conversion reads false and the
        // pool no longer lists it.
        World.RegisterScene("Empty", () => { });
        World.LoadLevel("Empty");
        Assert.False(a);
        Assert.False(ObjectPool.IsPooled(a));
    }

    [Fact]
    public void RotateSwayParticleAndTextSortingSetTheirObjects()
    {
        var holder = new GameObject("Holder");
        holder.SetActive(false);
        var rotate = new GameObject("Rotate").AddComponent<ActionRotate>();
        rotate.speed = 90;
        var sway = new GameObject("Sway").AddComponent<ActionSway>();
        sway.amplitude = 10;
        sway.cycle = 4;
        var particle = new GameObject("Particle", typeof(SpriteRenderer), typeof(Particle));
        var text = new GameObject("Text", typeof(TextMesh));
        text.transform.parent = holder.transform;
        var sorting = text.AddComponent<TextSprite>();
        sorting.sortingLayer = "UI";
        sorting.sortingOrder = 3;
        holder.SetActive(true);
        Frames(1);

        Assert.InRange(rotate.transform.rotation.z, 85, 90.01f);
        // Sway is expected to follow sin(time · 2π / cycle) · amplitude: at time 1 with cycle 4
        // that is sin(π/2) · 10 = 10.
        Assert.Equal(Mathf.Sin(Time.time * 2 * Mathf.PI / 4) * 10, sway.transform.localRotation.z, 3);
        Assert.Equal("Bird", particle.renderer.sortingLayerName);
        Assert.Equal("UI", text.renderer.sortingLayerName);
        Assert.Equal(3, text.renderer.sortingOrder);
    }
}
