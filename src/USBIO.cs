/*
 * Wraps a native I/O board that handles buttons, coin inserts and coin or ticket payouts. Once
 * Open succeeds, the agent calls Tick every frame, which drains the board's message queue into
 * per-key flags and per-player counters. Game code reads keys, takes and clears counters, and
 * requests payouts; each payout records how many items are still owed and starts a timeout that
 * each ejection message renews.
 */
using System.Collections.Generic;
using UnityEngine;

public static class USBIO
{
    /// <summary>
    /// Maps board button numbers 0 to 8 to key numbers; pairs 4/5 and 6/7 are swapped.
    /// </summary>
    private static int[] keyMap = new int[] { 0, 1, 2, 3, 5, 4, 7, 6, 8 };
    /// <summary>
    /// Seconds allowed after a payout request or the previous ejection before the next ejection
    /// counts as overdue.
    /// </summary>
    public static float ejectionTimeout = 4;

    private static USBIOAgent agent;

    private class PlayerStatus
    {
        public int insertedCoins;
        public int ejectedTickets;
        public int ejectedCoins;
        public bool ticketError;
        public bool coinError;
        public int pendingCoins;
        public int pendingTickets;
        public float ticketExpiry = float.PositiveInfinity;
        public float coinExpiry = float.PositiveInfinity;
    }

    /// <summary>
    /// down is the held state; edge marks one tick in which down changed, and combining it with
    /// down gives press or release.
    /// </summary>
    private class KeyStatus
    {
        public bool down;
        public bool edge;
        /// <summary>
        /// A release that came in the same tick as its press; it takes effect on the next tick.
        /// </summary>
        public bool released;
    }

    /// <summary>
    /// Keys are indexed by MakeHashKey and players by board player number; entries are created on
    /// first read or message and never removed.
    /// </summary>
    private static Dictionary<int, PlayerStatus> players = new Dictionary<int, PlayerStatus>();
    private static Dictionary<int, KeyStatus> keys = new Dictionary<int, KeyStatus>();

    /// <summary>
    /// 0 until the board answers, then 1 for a positive answer and -1 for any other; both Open and
    /// Close reset it.
    /// </summary>
    private static int verification;

    static USBIO()
    {
        agent = new GameObject("USBIOAgent").AddComponent<USBIOAgent>();
    }

    public static void Open()
    {
        if (IsOpen()) { Close(); }

        verification = 0;
        // If native init fails the agent stays disabled, so IsOpen is false and no ticks run.
        if (USBIONative.native_init())
        {
            agent.enabled = true;
        }
    }

    public static void Close()
    {
        USBIONative.native_shutdown();
        agent.enabled = false;

        verification = 0;
    }

    public static bool IsOpen()
    {
        return agent.enabled;
    }

    public static void Tick()
    {
        if (!USBIONative.io_tick())
        {
            Close();
            return;
        }

        // Edges only last one frame, so they are cleared before the new messages are read; a
        // held-back release becomes this frame's up edge.
        foreach (var kv in keys)
        {
            kv.Value.edge = kv.Value.released;
            kv.Value.down &= !kv.Value.released;
            kv.Value.released = false;
        }

        while (true)
        {
            var msg = USBIONative.io_get_msg();
            // -1 marks an empty queue; everything queued since the last tick is handled within
            // this one frame.
            if (msg == -1)
            {
                 break;
            }
            ProcessMsg(msg);
        }
    }

    private static int MakeHashKey(int player, int key)
    {
        // Player goes in the high bits and key in the low 16; operator keys use player -1, whose
        // shifted value is negative and so cannot collide with players 0 to 255.
        return (player << 16) | key;
    }

    private static void ProcessMsg(int msg)
    {
        // Message layout: the low byte is the type, the next byte the player or response value,
        // and the third byte the board button number.
        switch (msg & 0xff)
        {
            case 1: // player button pressed
            {
                    var stat = GetOrCreate(keys, MakeHashKey((msg >> 8) & 0xff, keyMap[(msg >> 16) & 0xff]));
                    stat.edge = !stat.down;
                    stat.down = true;
                    break;
            }
            case 2: // player button released
            {
                    var stat = GetOrCreate(keys, MakeHashKey((msg >> 8) & 0xff, keyMap[(msg >> 16) & 0xff]));
                    // A press in this same tick keeps its down edge for one frame.
                    if (stat.down && stat.edge) { stat.released = true; break; }
                    // A release outside that case sets edge only if the key was down, so a stray
                    // release makes no up edge.
                    stat.edge = stat.down;
                    stat.down = false;
                    break;
            }
            case 3: // operator button pressed
            {
                    var stat = GetOrCreate(keys, MakeHashKey(-1, keyMap[(msg >> 16) & 0xff]));
                    stat.edge = !stat.down;
                    stat.down = true;
                    break;
            }
            case 4: // operator button released
            {
                    var stat = GetOrCreate(keys, MakeHashKey(-1, keyMap[(msg >> 16) & 0xff]));
                    if (stat.down && stat.edge) { stat.released = true; break; }
                    stat.edge = stat.down;
                    stat.down = false;
                    break;
            }
            case 5: // coin inserted
            {
                var stat = GetOrCreate(players, (msg >> 8) & 0xff);
                stat.insertedCoins++;
                break;
            }
            case 6: // coin ejected
            {
                var stat = GetOrCreate(players, (msg >> 8) & 0xff);
                stat.ejectedCoins++;
                // Each ejected coin lowers the owed count, never below zero, and restarts the
                // timeout, or clears it once nothing is owed; with 3 owed and an ejection at t=10,
                // 2 remain owed and an error is reported after t=14.
                stat.pendingCoins = Mathf.Max(stat.pendingCoins -1,0);
                stat.coinExpiry = stat.pendingCoins == 0 ? float.PositiveInfinity : Time.time + ejectionTimeout;
                UnityEngine.Debug.Log("============ Coin Feedback");
                break;
            }
            case 7: // ticket ejected
            {
                var stat = GetOrCreate(players, (msg >> 8) & 0xff);
                stat.ejectedTickets++;
                stat.pendingTickets = Mathf.Max(stat.pendingTickets -1,0);
                stat.ticketExpiry = stat.pendingTickets == 0 ? float.PositiveInfinity : Time.time + ejectionTimeout;
                break;
            }

            case 15: // verification response
            {
                verification = ((msg >> 8) & 0xff) == 1 ? 1 : -1;
                break;
            }
        }
    }

    private static V GetOrCreate<K, V>(this Dictionary<K, V> dict, K key) where V : class, new()
    {
        V val;
        try
        {
            val = dict[key];
        }
        catch(KeyNotFoundException)
        {
            val = new V();
            dict[key] = val;
        }
        return val;
    }

    public static bool GetKey(int player, int key)
    {
        var stat = GetOrCreate(keys, MakeHashKey(player, key));
        return stat.down;
    }

    public static bool GetKeyDown(int player, int key)
    {
        var stat = GetOrCreate(keys, MakeHashKey(player, key));
        return stat.down && stat.edge;
    }

    public static bool GetKeyUp(int player, int key)
    {
        var stat = GetOrCreate(keys, MakeHashKey(player, key));
        return !stat.down && stat.edge;
    }

    /// <summary>
    /// The three counter getters return the count since the previous call and reset it, so each
    /// event is reported once.
    /// </summary>
    public static int GetInsertedCoins(int player)
    {
        var stat = GetOrCreate(players, player);
        int num = stat.insertedCoins;
        stat.insertedCoins = 0;
        return num;
    }

    public static int GetEjectedTickets(int player)
    {
        var stat = GetOrCreate(players, player);
        int num = stat.ejectedTickets;
        stat.ejectedTickets = 0;
        return num;
    }

    public static int GetEjectedCoins(int player)
    {
        var stat = GetOrCreate(players, player);
        int num = stat.ejectedCoins;
        stat.ejectedCoins = 0;
        return num;
    }

    /// <summary>
    /// Reports an error once the timeout passes with tickets still owed, then cancels the payout by
    /// requesting zero, which resets the expiry so the error is reported once.
    /// </summary>
    public static bool GetTicketEjectionError(int player)
    {
        var stat = GetOrCreate(players, player);
        bool error = Time.time > stat.ticketExpiry;

        if (error) { EjectTickets(player, 0); }
        return error;
    }

    public static bool GetCoinEjectionError(int player)
    {
        var stat = GetOrCreate(players, player);
        bool error = Time.time > stat.coinExpiry;

        if (error) { EjectCoins(player, 0); }
        return error;
    }

    public static int GetVerification()
    {
        return verification;
    }

    public static bool CheckPowerDown()
    {
        return USBIONative.check_lose_power();
    }

    public static void SetLight(int player, bool light1, bool light2)
    {
        if (IsOpen())
        {
            USBIONative.io_set_light((byte)player, light1, light2);
        }
    }

    /// <summary>
    /// Sends the request only while open but always records the owed count, so the timeout runs
    /// even without a board; zero cancels and clears the expiry. Also discards ejected coins not
    /// yet read by GetEjectedCoins.
    /// </summary>
    public static void EjectCoins(int player, int num)
    {
        if (IsOpen())
        {
            USBIONative.io_return_coin((byte)player, num);
            UnityEngine.Debug.Log("============ EjectCoins " + num.ToString());
        } 

        var stat = GetOrCreate(players, player);
        stat.pendingCoins = num;
        stat.ejectedCoins = 0;
        stat.coinExpiry = num == 0 ? float.PositiveInfinity : Time.time + ejectionTimeout;
    }

    public static void EjectTickets(int player, int num)
    {
        if (IsOpen())
        {
            USBIONative.io_return_ticket((byte)player, num);
        }

        var stat = GetOrCreate(players, player);
        stat.pendingTickets = num;
        stat.ejectedTickets = 0;
        stat.ticketExpiry = num == 0 ? float.PositiveInfinity : Time.time + ejectionTimeout;
    }
}
