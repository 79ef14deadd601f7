/*
 * Plays the whole game through a Cabinet, sending key presses, board messages and waits, and
 * reading the printed screens, prefs file and exit state back. Most tests start from the default
 * credited cabinet. NoCredit instead walks the setup menu to turn trial mode off, and
 * PlayOneReward and Audit wrap the repeated key sequences. Timings and screen-index ranges in the
 * asserts are the windows the game is expected to hit, since Fly produces one screen per loop
 * step.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The game's jobs, each played through the start with typed commands on the scenes it builds.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Fire is the keyboard fire key shared with Cabinet.Fly, and the arrow names are the key names
    /// the Player accepts after "press".
    /// </summary>
    const string Fire = Cabinet.Fire, Down = "DownArrow", Up = "UpArrow", Left = "LeftArrow", Right = "RightArrow";

    /// <summary>
    /// Trial mode off, then two coins per play (and a ticket value of 1 when asked) with the data
    /// reset that the change asks for, so that the cabinet has no credit.
    /// </summary>
    static Cabinet NoCredit(bool board = true, bool ticketValueOne = false)
    {
        var c = new Cabinet(board: board);
        // The half-second wait lets the title come up before F2. This path turns trial mode off
        // and sets two coins per play.
        c.Send("wait 0.5").Setup(Down, Down, Down, Down, Right, Down, Down, Down, Down, Fire);
        // "wait 0" does nothing and keeps the send in the same shape when the ticket value is left
        // unchanged.
        c.Setup(Right, Down, Down, Down).Send(ticketValueOne ? "press " + Right : "wait 0");
        // Leaving setup after a coin or reward change brings up the clear-counters question, and
        // the second Fire answers it. That clears the trial credit.
        return c.Setup(Up, Up, Up, Up, Fire, Fire).Send("wait 0.5");
    }

    /// <summary>
    /// Counts sprites whose drawn name starts with the prefix, e.g. "cloud_" or "heart".
    /// </summary>
    static int Count(string screen, string what) { return Cabinet.Parse(screen).Count(s => s.what.StartsWith(what)); }

    /// <summary>
    /// Returns the quoted text of the named object. When no such line exists the match fails and
    /// its group is empty, so Equal fails instead of throwing.
    /// </summary>
    static string Text(string screen, string name) { return Regex.Match(screen, "^" + name + ": \"(.*)\"", RegexOptions.Multiline).Groups[1].Value; }

    /// <summary>Two screens half a second apart, to see through the blinking hints.</summary>
    static string Seen(Cabinet c) { return c.Show() + c.Send("wait 0.5").Show(); }

    [Fact]
    public void WarningsShowInTurnThenTheGameLoads()
    {
        using var c = new Cabinet("Preface");
        // Each warning is checked about four seconds apart, at 0.1, 4.1 and 8.1 s, and the game
        // scene follows the English one.
        Assert.Contains("WarningZh: warning_zh", c.Send("wait 0.1").Show());
        string en = c.Send("wait 4").Show();
        Assert.Contains("WarningEn: warning_en", en);
        Assert.DoesNotContain("WarningZh", en);
        string game = c.Send("wait 4").Show();
        Assert.DoesNotContain("Warning", game);
        Assert.Contains("Title: title", game);
    }

    [Fact]
    public void StartUpResetsTheCabinetWithTheTrialCredit()
    {
        using var c = new Cabinet();
        string screen = Seen(c.Send("wait 0.5"));
        Assert.Contains("Title: title", screen);
        Assert.Contains("TrialModeHint: \"TRIAL MODE\"", screen);
        // After start-up the trial credit shows as one life, and the setup menu shows the values
        // the reset set.
        Assert.Equal("1", Text(screen, "LivesNum"));
        Assert.Contains("PressToStart", screen);
        Assert.DoesNotContain("I/O board", screen);
        string menu = c.Setup(Down, Down, Down).Show();
        Assert.Contains("label: 100000 [green]", menu);
        Assert.Contains("label: On", menu);

        // SUPERENGINE_NO_BOARD makes the start report the I/O board as missing on its first
        // screen.
        using var noBoard = new Cabinet(board: false);
        Assert.Contains("box: I/O board not found [red]", noBoard.Send("wait 0.5").Show());
    }

    [Fact]
    public void CoinsBuyLivesPerWholePlayAndKeepTheRemainder()
    {
        using var c = NoCredit();
        c.Setup(Down, Right, Right, Up, Up, Fire, Fire).Send("wait 0.5");
        string idle = Seen(c);
        Assert.Equal("0", Text(idle, "LivesNum"));
        Assert.Contains("InsertCoin", idle);
        // Two keyboard coins and one board coin (type 5, as in the wrapper test) make 3 coins. At
        // two per play that buys one play of 3 lives and leaves 1 toward the next, shown as "1/2".
        c.Send("press C", "board 5", "press C", "wait 0.2");
        string ready = Seen(c);
        Assert.Equal("3", Text(ready, "LivesNum"));
        Assert.Equal("1/2", Text(ready, "CoinsNum"));
        Assert.Contains("PressToStart", ready);
        Assert.DoesNotContain("InsertCoin", ready);
        // Prefs are written on the five-second save, so the count appears in the file only after
        // this wait.
        c.Send("wait 5").Show();
        Assert.Equal(3, c.Prefs()["InsertedCoins"]);
    }

    [Fact]
    public void AFireKeyInReadyStartsAGameAndEscapeQuits()
    {
        using var c = new Cabinet();
        string fading = c.Send("wait 0.5", "press " + Fire, "wait 0.2").Show();
        Assert.Equal("0", Text(fading, "LivesNum"));
        // Starting spends the credit, so lives read 0 while the fader covers the change of scene.
        Assert.Matches("Fader: fader at .* alpha", fading);
        string entering = c.Send("wait 0.8").Show();
        Assert.DoesNotContain("Title", entering);
        // The bird flies in from the left. It is between x -4.9 and -2.1 one second after Fire and
        // stops at -2 by 1.7 s.
        float x = Cabinet.Parse(entering).First(s => s.what.StartsWith("bird_body")).x;
        Assert.InRange(x, -4.9f, -2.1f);
        string playing = c.Send("wait 0.7").Show();
        Assert.Equal(-2, Cabinet.Parse(playing).First(s => s.what.StartsWith("bird_body")).x);
        Assert.Contains("ScoreHint", playing);

        using var quit = new Cabinet();
        // Finish closes input and collects the output after the last screen, where the quit
        // message is printed.
        Assert.Contains("quit", quit.Send("wait 0.5", "press Escape").Finish());
        Assert.True(quit.HasExited);
    }

    [Fact]
    public void HoldingClimbsReleasingHopsThenFallsAndLeavingTheBandEndsTheGame()
    {
        using var c = new Cabinet();
        // y0 is taken once the bird has settled 1.5 s into play. Each later height is measured
        // against the one before.
        float y0 = Cabinet.BirdY(c.Send("wait 0.5", "press " + Fire, "wait 1.5").Show());
        float held = Cabinet.BirdY(c.Send("down " + Fire, "wait 1").Show());
        Assert.InRange(held - y0, 2.5f, 3.5f);
        float hop = Cabinet.BirdY(c.Send("up " + Fire, "wait 0.3").Show());
        Assert.InRange(hop - held, 0.3f, 0.6f);
        float fall = Cabinet.BirdY(c.Send("wait 1.4").Show());
        Assert.InRange(held - fall, 2f, 3.5f);
        // JoystickButton0 works as a fire key too.
        float third = Cabinet.BirdY(c.Send("down JoystickButton0", "wait 0.5").Show());
        Assert.InRange(third - fall, 1f, 2f);
        c.Send("up JoystickButton0", "wait 1.4");
        // Leaving the height band ends the game, but the score panel appears only after a further
        // delay.
        Assert.DoesNotContain("ScorePanel", c.Show());
        Assert.Contains("ScorePanel: score_panel", c.Send("wait 4").Show());
    }

    [Fact]
    public void CloudsComeByDistanceInPairsLaterAndHitsCostHearts()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5", "press " + Fire, "wait 1.4");
        // Flying high avoids the clouds. The first cloud must show within screens 5 to 25, and
        // clouds side by side at one x appear only after screen 200.
        var high = c.Fly(45, s => 4);
        int first = high.FindIndex(s => Count(s, "cloud_") > 0);
        Assert.InRange(first, 5, 25);
        Assert.Contains(high.Skip(200), s => Cabinet.Parse(s).Where(p => p.what.StartsWith("cloud_")).GroupBy(p => p.x).Any(g => g.Count() == 2));
        Assert.DoesNotContain(high.Take(200), s => Cabinet.Parse(s).Where(p => p.what.StartsWith("cloud_")).GroupBy(p => p.x).Any(g => g.Count() == 2));
        // Targeting height 0 flies into the clouds: hearts must drop between consecutive screens,
        // and the game ends with the score panel.
        var low = c.Fly(60, s => 0);
        var hearts = low.TakeWhile(s => !s.Contains("ScorePanel")).Select(s => Count(s, "heart")).ToList();
        Assert.Contains(hearts.Zip(hearts.Skip(1)), p => p.Second < p.First);
        Assert.Contains(low, s => s.Contains("ScorePanel"));
    }

    [Fact]
    public void ItemsTakeEffectAndPowerUpsExpire()
    {
        using var c = new Cabinet();
        var screens = new System.Collections.Generic.List<string>();
        // Twelve games give the random items enough chances to appear. Each game flies 40 s and
        // then waits 6 s for its end.
        for (int game = 0; game < 12; game++)
        {
            c.Send("wait 0.5", "press " + Fire, "wait 1.4");
            screens.AddRange(c.Fly(40, s =>
            {
                // Steers toward the nearest item still ahead of the bird at x -2, taking items
                // past -2.5 as ahead; with none in sight it holds at 4.
                var items = Cabinet.Parse(s).Where(p => p.name.StartsWith("Item") && p.x > -2.5f).OrderBy(p => p.x);
                return items.Any() ? items.First().y : 4;
            }));
            c.Send("wait 6");
        }
        // Marks screens that show the bird, so screen changes across a game's end are not taken as
        // item effects.
        var bird = screens.Select(s => !float.IsNaN(Cabinet.BirdY(s))).ToList();
        // A heart gained between two screens during play shows an item took effect.
        Assert.Contains(Enumerable.Range(1, screens.Count - 1), i => bird[i - 1] && bird[i] && Count(screens[i], "heart") > Count(screens[i - 1], "heart"));
        Assert.Contains(screens, s => s.Contains("BonusTip: tip_song"));
        Assert.Contains(screens, s => s.Contains("Front: fruit_"));
        Assert.Contains(screens, s => s.Contains("Cutting(Clone): cutting_ring"));
        Assert.Contains(screens, s => s.Contains("BonusHint(Clone): bonus_100"));
        foreach (var aura in new[] { "Stealth: stealth_aura", "Flower: flower_aura", "Lightning: lightning" })
        {
            // Runs of screens with the aura that end while the bird lives: the power-up expired.
            var runs = new System.Collections.Generic.List<int>();
            for (int i = 1, run = 0; i < screens.Count; i++)
            {
                run = screens[i - 1].Contains(aura) ? run + 1 : 0;
                if (run > 0 && !screens[i].Contains(aura) && bird[i]) { runs.Add(run); }
            }
            // Each power-up must have one live run of 75 to 85 screens.
            Assert.Contains(runs, r => r >= 75 && r <= 85);
        }
    }

    [Fact]
    public void TheBackgroundTurnsToNightAndTheNextDayPays500()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5", "press " + Fire, "wait 1.4");
        var screens = c.Fly(45, s => 4);
        int night = screens.FindIndex(s => s.Contains("Background: night_bg_0"));
        int nextDay = screens.FindIndex(s => s.Contains("Background: day_bg_1"));
        // Night arrives between screens 170 and 220 and the next day between 380 and 420; the
        // day's fair bonus tip follows it.
        Assert.InRange(night, 170, 220);
        Assert.InRange(nextDay, 380, 420);
        Assert.Contains(screens.Skip(nextDay), s => s.Contains("BonusTip: tip_fair"));
        int score = int.Parse(Text(screens.Last(), "ScoreNum"));
        // The final score must be the flight's 440 to 470 points plus the 500 the next day pays,
        // 940 to 970.
        Assert.InRange(score, 500 + 440, 500 + 470);
    }

    [Fact]
    public void GameOverShowsTheScoreTimeAndHighestBanner()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5", "press " + Fire, "wait 1.4");
        c.Fly(12, s => 4);
        string panel = c.Send("wait 6").Show();
        int score = int.Parse(Text(panel, "ScorePanelNum"));
        Assert.InRange(score, 130, 170);
        // Twelve seconds of flight must give 130 to 170 points and a time of 13 to 17 s, counting
        // the run-in before Fly.
        Assert.Matches("TimeNum: \"00:1[3-7]\"", panel);
        Assert.Contains("Banner0: banner_good", panel);
        Assert.DoesNotContain("Banner1", panel);
    }

    /// <summary>Flies a game of 1000 points or more, then waits for its end and the payout.</summary>
    static void PlayOneReward(Cabinet c, int coins)
    {
        // coins is the number of keyboard coins pressed before starting; 0 plays on the existing
        // credit.
        c.Send(Enumerable.Repeat("press C", coins).ToArray()).Send("wait 0.5", "press " + Fire, "wait 1.4");
        c.Fly(60, s => 4);
        c.Send("wait 8");
    }

    /// <summary>
    /// The fifth entry of the setup menu opens the audit screen.
    /// </summary>
    static string Audit(Cabinet c) { return c.Setup(Down, Down, Down, Down, Down, Fire).Show(); }

    [Fact]
    public void ScoreOverTheRewardValueIsPaidAndCounted()
    {
        using var c = NoCredit(ticketValueOne: true);
        PlayOneReward(c, 2);
        string audit = Audit(c);
        // With a ticket value of 1, one reward game ejects exactly one ticket.
        Assert.Matches("label: Ejected tickets\r?\nlabel: 1\r?\n", audit);
    }

    [Fact]
    public void AnEjectionErrorShowsAndAFireKeyRetries()
    {
        // Without a board the ticket ejection cannot finish, so its error follows after about four
        // seconds. That matches the closed-board coin error in the wrapper test.
        using var c = NoCredit(board: false, ticketValueOne: true);
        PlayOneReward(c, 2);
        Assert.Contains("Ejecting: ejecting_tickets", c.Show());
        string error = c.Send("wait 4").Show();
        Assert.Contains("EjectionError: ejection_error_tickets", error);
        Assert.DoesNotContain("Ejecting:", error);
        string retry = c.Send("press " + Fire).Show();
        Assert.Contains("Ejecting: ejecting_tickets", retry);
        Assert.DoesNotContain("EjectionError", retry);
    }

    [Fact]
    public void TrialModePaysNothing()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5").Setup(Down, Down, Down, Right, Up, Up, Up, Up, Fire, Fire).Send("wait 0.5");
        PlayOneReward(c, 0);
        string after = c.Show();
        Assert.DoesNotContain("Ejecting", after);
        Assert.Contains("Title: title", after);
        // In trial mode the game goes straight back to the title with no ejection, and the counter
        // stays 0.
        Assert.Matches("label: Ejected tickets\r?\nlabel: 0\r?\n", Audit(c));
    }

    [Fact]
    public void WithNoCreditTheDemoFliesUntilAFireKeyOrACoin()
    {
        using var c = NoCredit();
        // With no credit the title stays about four seconds and the demo flight starts within six.
        Assert.Contains("Title: title", c.Send("wait 4").Show());
        string demo = c.Send("wait 2").Show();
        Assert.DoesNotContain("Title", demo);
        Assert.False(float.IsNaN(Cabinet.BirdY(demo)));
        Assert.Contains("Title: title", c.Send("press " + Fire, "wait 1").Show());
        Assert.DoesNotContain("Title", c.Send("wait 6").Show());
        // A coin ends the demo and counts toward the next play. Half a play pays nothing, so the
        // demo does not come back within 10 s.
        string afterCoin = c.Send("press C", "wait 1").Show();
        Assert.Contains("Title: title", afterCoin);
        Assert.Equal("1/2", Text(afterCoin, "CoinsNum"));
        Assert.Contains("Title: title", c.Send("wait 10").Show());
    }

    [Fact]
    public void SetupMenuChangesOptionsAndAsksForADataResetOnExit()
    {
        using var c = new Cabinet();
        // Right on the second row changes coins per play to 2. Right on the fourth switches reward
        // mode from tickets to capsules, which shows the points-per-capsule row.
        string menu = c.Send("wait 0.5").Setup(Right, Down, Down, Right).Show();
        Assert.Matches("label: Coins per play\r?\nlabel: 2\r?\n", menu);
        Assert.Contains("label: Reward mode [green]", menu);
        Assert.Contains("label: Capsules [green]", menu);
        Assert.Contains("label: Points per capsule", menu);
        // Three Ups reach the exit row. Leaving after those changes asks whether to clear the
        // counters.
        string confirm = c.Send("press " + Up, "press " + Up, "press " + Up, "press " + Fire).Show();
        Assert.Contains("box: Coin or reward options changed. Clear all counters? [yellow]", confirm);
        // Right then Fire picks the other answer, which puts the options back and keeps the setup
        // menu open.
        string reverted = c.Send("press " + Right, "press " + Fire).Show();
        Assert.DoesNotContain("box: Confirm", reverted);
        Assert.Contains("label: Tickets", reverted);
        Assert.Contains("box: Setup", reverted);
        string closed = c.Send("press " + Fire).Show();
        Assert.DoesNotContain("box: Setup", closed);
        Assert.DoesNotContain("CoinsNum", closed);

        c.Send("press " + Fire, "wait 1", "press F2");
        string tip = c.Show();
        Assert.Contains("box: Setup is available only when no game is running [yellow]", tip);
        // The tip line also starts with "box: Setup", so the check is for a line that is exactly
        // the menu title.
        Assert.DoesNotMatch("(?m)^box: Setup\r?$", tip);
    }

    [Fact]
    public void TheAuditScreenShowsTheCounters()
    {
        using var c = new Cabinet();
        string audit = Audit(c.Send("wait 0.5", "press C", "press C"));
        Assert.Contains("box: Audit", audit);
        // Coins inserted since the last data reset count only under inserted coins; the historical
        // total stays 0 here.
        Assert.Matches("label: Historical inserted coins\r?\nlabel: 0\r?\nlabel: Inserted coins\r?\nlabel: 2\r?\nlabel: Ejected tickets\r?\nlabel: 0", audit);
        Assert.Contains("label: Exit [green]", audit);
        Assert.DoesNotContain("box: Audit", c.Send("press " + Fire).Show());
    }

    [Fact]
    public void ADataResetClearsTheCountersAndKeepsTheHistoricalTotal()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5", "press C", "press C").Setup(Down, Down, Down, Down, Down, Down, Fire);
        Assert.Contains("box: Clear all counters? [yellow]", c.Show());
        c.Send("press " + Fire, "press " + Up, "press " + Fire);
        // The reset moves the 2 coins into the historical total and zeroes the inserted count.
        Assert.Matches("label: Historical inserted coins\r?\nlabel: 2\r?\nlabel: Inserted coins\r?\nlabel: 0\r?\n", c.Show());
    }

    [Fact]
    public void TheOnlineUpdateAsksForTheEightDigitPassword()
    {
        using var c = new Cabinet();
        string dialog = c.Send("wait 0.5").Setup(Up, Up, Fire).Show();
        Assert.Contains("box: Enter password", dialog);
        // The dialog opens with eight digits at 0, and submitting them is refused; the dialog
        // closes about a second later.
        Assert.Equal(8, Regex.Matches(dialog, "^label: 0", RegexOptions.Multiline).Count);
        Assert.Contains("label: Wrong password [red]", c.Send("press " + Fire).Show());
        Assert.DoesNotContain("Enter password", c.Send("wait 1").Show());

        // 20130110, digit by digit.
        c.Send("press " + Fire, "press " + Up, "press " + Up, "press " + Right, "press " + Right, "press " + Up, "press " + Right,
            "press " + Up, "press " + Up, "press " + Up, "press " + Right, "press " + Right, "press " + Up, "press " + Right, "press " + Up);
        Assert.Matches("label: 2\\s+label: 0\\s+label: 1\\s+label: 3\\s+label: 0\\s+label: 1\\s+label: 1 \\[green\\]\\s+label: 0", c.Show());
        string after = c.Send("press " + Fire).Show();
        Assert.DoesNotContain("Enter password", after);
        Assert.DoesNotContain("Wrong password", after);
        // The right password starts the updater in the cabinet's working folder, and the Player
        // exits.
        Assert.Contains("Online updater started in " + c.dir, after);
        Assert.True(c.HasExited);
    }

    [Fact]
    public void PrefsAreSavedEveryFiveSecondsOnLeavingSetupAndAtPowerDown()
    {
        using var c = new Cabinet();
        c.Send("wait 0.5", "press C").Show();
        // One coin is not on disk until the next five-second save.
        Assert.False(c.Prefs().ContainsKey("InsertedCoins"));
        c.Send("wait 5").Show();
        Assert.Equal(1, c.Prefs()["InsertedCoins"]);
        // Up then Fire leaves setup, which saves at once.
        c.Send("press C").Setup(Up, Fire).Show();
        Assert.Equal(2, c.Prefs()["InsertedCoins"]);
        // powerdown saves the third coin and exits the Player.
        c.Send("press C", "powerdown");
        Assert.True(c.HasExited);
        Assert.Equal(3, c.Prefs()["InsertedCoins"]);
    }

    [Fact]
    public void TheKeyCodeSceneShowsTheKeyPressed()
    {
        using var c = new Cabinet("KeyCode");
        // The key name shows while Space is held, and release clears it.
        Assert.Contains("KeyCode: \"Space\"", c.Send("down Space").Show());
        Assert.Contains("KeyCode: \"Space\"", c.Send("wait 0.5").Show());
        Assert.DoesNotContain("KeyCode:", c.Send("up Space").Show());
    }

    [Fact]
    public void ScenePiecesMove()
    {
        using var c = new Cabinet();
        string first = c.Send("wait 0.1").Show();
        Assert.Matches("Note0: note at -3.00, -0.[0-9]+ alpha", first);
        Assert.Matches("Fader: fader at 0.00, 0.00 alpha", first);
        string later = c.Send("wait 0.5").Show();
        // After 0.6 s the note has stopped at -1.00 with no alpha, the fader is gone and the cover
        // cloud has moved.
        Assert.Matches("Note0: note at -3.00, -1.00\r?\n", later);
        Assert.DoesNotContain("Fader", later);
        Assert.NotEqual(Cabinet.Parse(first).First(s => s.name == "CoverCloud0").x, Cabinet.Parse(later).First(s => s.name == "CoverCloud0").x);
        // PressToStart blinks, so two screens half a second apart differ.
        Assert.NotEqual(later.Contains("PressToStart"), c.Send("wait 0.5").Show().Contains("PressToStart"));

        // Left alone after Fire, the bird dies within five seconds, leaving four feathers that are
        // gone four seconds later.
        string dead = c.Send("press " + Fire, "wait 5").Show();
        Assert.Equal(4, Count(dead, "feather_"));
        Assert.Equal(0, Count(c.Send("wait 4").Show(), "feather_"));
    }
}
