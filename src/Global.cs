/*
 * Runs an arcade flying game and its coin-operated cabinet: it counts credits, runs a short demo
 * while idle, plays rounds, and pays out rewards through the USBIO board. `Awake` disables the
 * component and loads `rules.json`; `Init` then opens the board, builds the operator options and
 * re-enables the component, so `Start` and `Update` only run after setup. The `state` field gates
 * what `Update` does with input, and `None` is used during fades and transitions to block input. A
 * round is a set of named coroutines that share the `flow` set: `BackgroundProc`, `FlowProc`,
 * `SpawnProc` and `BirdEnterProc`/`BirdMoveProc`, or `BirdDemoProc` in the demo. They are started
 * by name so that `BirdDieProc` and `Update` can stop them one by one. Lives, pending coins and
 * payout counters are stored in `PlayerPrefs` and flushed every five seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Global : MonoBehaviour {
    /// <summary>
    /// Set in `Awake` to the running instance, so other components can reach it through
    /// `Global.it`.
    /// </summary>
    public static Global it;
    /// <summary>
    /// `Idle` waits for coins and `Demo` plays the attract run. `Ready` has at least one life
    /// stored, `Playing` is a round in progress, and `Ejecting` and `EjectionError` cover reward
    /// payout. `None` is a transient state in which `Update` reacts to nothing but coins, setup and
    /// power-down.
    /// </summary>
    private enum OperationState {
        None,
        Idle,
        Demo,
        Ready,
        Playing,
        Ejecting,
        EjectionError
    }
    /// <summary>
    /// A vertical band the bird can pass through; `CalcTarget` steers toward the center of the
    /// widest one.
    /// </summary>
    struct Gap {
        public float center;
        public float width;
        public Gap(float center, float width) {
            this.center = center;
            this.width = width;
        }
    }
    /// <summary>
    /// Spare hearts; a cloud hit with a heart left costs one heart instead of the run. It starts at
    /// 1 for each run.
    /// </summary>
    internal int revivals;
    /// <summary>
    /// World units per second that the flow scrolls left. It equals `flowSpeedFast` only while the
    /// flower item is active, and `OnBirdHitCloud` tests for exactly that.
    /// </summary>
    internal float flowSpeed;
    /// <summary>
    /// Every live enemy and item on screen, each taken from `ObjectPool`; whoever removes an entry
    /// must also recycle it.
    /// </summary>
    internal HashSet<FlowObject> flow = new HashSet<FlowObject>();
    internal JSONObject strings;
    /// <summary>
    /// Points at `cloudEnemies` or `fruitEnemies`; `ReplaceEnemies` swaps by index, so both arrays
    /// must line up.
    /// </summary>
    private FlowObject[] enemies;
    /// <summary>
    /// Total scroll since the run began; `SpawnProc` spaces enemies by this distance, not by time.
    /// </summary>
    private float distance;
    /// <summary>
    /// Position in the seven-note run played while repelling clouds in flower mode; index 6 earns
    /// the bonus.
    /// </summary>
    private int noteIndex;
    /// <summary>
    /// Completed day/night cycles. Each one widens the enemy choice in `ChooseEnemy` and adds 0.2 s
    /// to the item interval.
    /// </summary>
    private int switches;
    private float startTime;
    private int points;
    /// <summary>
    /// Rewards still to be paid out; lowered as the board reports ejected units.
    /// </summary>
    private int pendingRewards;
    /// <summary>
    /// Serial of the last repelled cloud. It starts at -10 so the first repel of a run never counts
    /// as a follow-on.
    /// </summary>
    private int repelledSerial;
    /// <summary>
    /// True while an item effect is active; the demo autopilot then flies straight at enemies
    /// instead of around them.
    /// </summary>
    private bool birdSafe;
    private OperationState state;
    /// <summary>
    /// Operator settings; code here reads `backValue` and commits edits with `Apply` when `dirty`
    /// is set.
    /// </summary>
    internal IntOption coinsPerPlay;
    internal IntOption livesPerPlay;
    internal IntOption rewardMode;
    internal IntOption ticketValue;
    internal IntOption capsuleValue;
    internal IntOption trialMode;

    public static JSONObject rules;

    public OneShotSound oneShotSound;

    public Sprite[] dayBgs;
    public Sprite[] nightBgs;
    public Sprite[] dayTops;
    public Sprite nightTop;
    public Sprite dayFixed;
    public Sprite nightFixed;
    public Scroll background;
    public Scroll top;
    public Scroll bottom;
    public SpriteRenderer fixedBg;
    public Fader fader;
    public Transform cover;

    public Bird bird;
    public Transform cutting;
    public ScorePanel scorePanel;

    public FlowObject[] cloudEnemies;
    public FlowObject[] fruitEnemies;
    public FlowObject[] items;

    public float flowSpeedNormal;
    public float flowSpeedFast;
    public float enemyInterval;
    public float itemInterval;
    public float itemDuration;
    public float birdSpeed;
    public float birdArch;
    public float birdTop;
    public float birdBottom;
    public int maxRevivals;
    public float sceneDuration;
    public float fadeDuration;
    public float switchDuration;
    public float bgmVolumeNormal;
    public float bgmVolumeLow;
    public float faderTime;

    public Sprite[] bonusHints;
    public SpriteRenderer bonusHint;

    public Sprite[] EjectingHints;
    public Sprite[] EjectionErrorHints;

    public AudioClip coinSound;
    public AudioClip[] bgms;
    public AudioClip[] songs;
    public AudioClip[] notes;
    public AudioClip birdCough;
    public AudioClip birdCheer;
    public AudioClip birdGotHeart;
    public AudioClip birdGotLeaf;
    public AudioClip birdGotLightning;
    public AudioClip birdGotFruit;
    public AudioClip birdHit;
    public AudioClip birdDie;
    public AudioClip fruitCut;
    public AudioClip cloudStruck;
    public AudioClip sceneSwitch;
    public AudioClip gameOver;
    public KeyCode keyCoin;
    public InputKey keyFire1;
    public InputKey keyFire2;
    public InputKey keyFire3;
    public InputKey keySetup;
    public InputKey keyUp;
    public InputKey keyDown;
    public InputKey keyLeft;
    public InputKey keyRight;
    public SetupUI setupUi;
    public IoBoardTip banner;
    public SetupTip setupTip;
    public TextAsset stringResources;

    public TextMesh livesNum;
    public TextMesh coinsNum;
    public Transform coinsIcon;
    public Transform sideHints;
    public SpriteRenderer ejecting;
    public SpriteRenderer ejectionError;
    public Transform insertCoin;
    public Transform pressToStart;

    public Transform scoreHint;
    public TextMesh scoreNum;
    public TextMesh trialModeHint;

    public string serialPort;

    /// <summary>
    /// Picks an index from a window that slides up the cloud array as `switches` grows, with an
    /// exclusive upper bound. With four clouds: at `switches` 0 the result is always 0, at 2 it is
    /// 0 to 2, and at 5 the window is Range(2,3), giving 2.
    /// </summary>
    int ChooseEnemy() {
        int idx = switches + 1;
        return UnityEngine.Random.Range(Mathf.Clamp(idx - cloudEnemies.Length, 0, cloudEnemies.Length - 1), Mathf.Min(idx, cloudEnemies.Length - 1));
    }

    /// <summary>
    /// The three vertical gaps are top-to-upper, upper-to-lower and lower-to-bottom. When none can
    /// fit a hop (`birdArch` + 0.2), one random gap is widened by that amount, either by moving one
    /// enemy or by pushing the two apart by half each.
    /// </summary>
    void AdjustGaps(CircleCollider2D upper, CircleCollider2D lower) {
        float upperGap = birdTop - (upper.transform.position.y + upper.radius);
        float midGap = (upper.transform.position.y - upper.radius) - (lower.transform.position.y + lower.radius);
        float lowerGap = (lower.transform.position.y - lower.radius) - birdBottom;
        float minGap = birdArch + 0.2f;
        if (upperGap < minGap && midGap < minGap && lowerGap < minGap) {
            switch (UnityEngine.Random.Range(0, 3)) {
                case 0:
                    upper.transform.Translate(0, -minGap, 0);
                    break;
                case 1:
                    upper.transform.Translate(0, minGap * 0.5f, 0);
                    lower.transform.Translate(0, -minGap * 0.5f, 0);
                    break;
                case 2:
                    lower.transform.Translate(0, minGap, 0);
                    break;
            }
        }
    }

    /// <summary>
    /// `border` is half the screen width plus 2, so spawns start off screen. The first enemy comes
    /// once 6 units have scrolled, then one every `enemyInterval` units. After 20 s of play there
    /// is a 10% chance of a same-serial pair instead. Items are timed in seconds, not distance.
    /// </summary>
    IEnumerator SpawnProc() {
        float border = Camera.main.orthographicSize * Camera.main.aspect + 2.0f;
        float nextEnemy = 6;
        float nextItem = Time.time;
        int enemySerial = 0;
        while (true) {
            if (distance - nextEnemy > 0) {
                nextEnemy += enemyInterval;
                // Pair members share a serial. `CalcTarget` uses that to treat them as one
                // obstacle, and `OnBirdHitCloud` uses it to count them as consecutive.
                if (Time.time - startTime > 20 && UnityEngine.Random.value < 0.1f) {
                    FlowObject upper = ObjectPool.Allocate<FlowObject>(enemies[ChooseEnemy()]);
                    upper.transform.position = new Vector3(border, UnityEngine.Random.Range(0.5f, 2.0f), 0);
                    upper.serial = enemySerial;
                    flow.Add(upper);
                    FlowObject lower = ObjectPool.Allocate<FlowObject>(enemies[ChooseEnemy()]);
                    lower.transform.position = new Vector3(border, UnityEngine.Random.Range(-2.0f, -0.5f), 0);
                    lower.serial = enemySerial;
                    flow.Add(lower);
                    FlowObject chosen = UnityEngine.Random.value > 0.5f ? upper : lower;
                    // One of the pair gets a `Raise` message; `AdjustGaps` then measures positions
                    // after it.
                    chosen.SendMessage("Raise");
                    AdjustGaps(upper.collider2D as CircleCollider2D, lower.collider2D as CircleCollider2D);
                }
                else {
                    FlowObject obj = ObjectPool.Allocate<FlowObject>(enemies[ChooseEnemy()]);
                    obj.transform.position = new Vector3(border, UnityEngine.Random.Range(-2.0f, 2.0f), 0);
                    obj.serial = enemySerial;
                    flow.Add(obj);
                }
                enemySerial++;
            }
            if (Time.time > nextItem) {
                // Next item after `itemInterval` plus 0.2 s per scene switch, give or take up to 3
                // s. For example, with an interval of 10 and two switches the gap is 7.4 to 13.4
                // s.
                nextItem = Time.time + itemInterval + switches * 0.2f + UnityEngine.Random.Range(-3.0f, 3.0f);
                FlowObject obj = ObjectPool.Allocate<FlowObject>(items[UnityEngine.Random.Range(0, items.Length)]);
                // Shifted by half its width so the item starts fully past the border.
                obj.transform.position = new Vector3(border + obj.renderer.bounds.extents.x, UnityEngine.Random.Range(-2.0f, 2.0f), 0);
                flow.Add(obj);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Recycles whatever a previous run left in the set before scrolling. `StartGameProc` and
    /// `DemoProc` start this before `SpawnProc`, so the clear cannot remove fresh spawns.
    /// </summary>
    IEnumerator FlowProc() {
        foreach (var i in flow) {
            ObjectPool.Recycle<FlowObject>(i);
        }
        flow.Clear();
        float border = Camera.main.orthographicSize * Camera.main.aspect + 2.0f;
        while (true) {
            float diff = flowSpeed * Time.deltaTime;
            distance += diff;
            List<FlowObject> passed = new List<FlowObject>();
            foreach (var i in flow) {
                if (!i.paused) {
                    // Items scroll 10% faster than enemies; paused objects stay put but are still
                    // checked against the border.
                    i.transform.Translate(-diff * ((i is Item) ? 1.1f : 1.0f), 0, 0, Space.World);
                }
                if (i.transform.position.x < -border) {
                    passed.Add(i);
                }
            }
            // Removal waits until after the loop because a `HashSet` cannot be changed while it is
            // being enumerated.
            foreach (var i in passed) {
                flow.Remove(i);
                ObjectPool.Recycle<FlowObject>(i);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Slides the bird from x -5 to x -2 over one second, then hands control to the player.
    /// `startTime` is set only here, so the timed part of the score starts when control begins.
    /// </summary>
    IEnumerator BirdEnterProc() {
        scoreHint.gameObject.SetActive(false);
        bird.Reset();
        bird.SetRandomCostume();
        bird.SetHearts(revivals);
        bird.SetFlutter(true);
        float z = bird.transform.position.z;
        Vector3 from = new Vector3(-5, 0, z);
        Vector3 to = new Vector3(-2, 0, z);
        var it = Utilities.Animate(1, p => {
            bird.transform.position = Vector3.Lerp(from, to, p);
            bird.ArrangeHearts();
        });
        while (it.MoveNext()) {
            yield return it.Current;
        }
        bird.SetFlutter(false);
        // A fire key already held when the entry ends starts the bird rising straight away,
        // instead of in a hop.
        StartCoroutine("BirdMoveProc", (keyFire1.Active() || keyFire2.Active() || keyFire3.Active()) && InputStack.Check());
        startTime = Time.time;
        scoreHint.gameObject.SetActive(true);
        // Set last so `Update` only checks altitude and input once the bird is in place.
        state = OperationState.Playing;
    }

    /// <summary>
    /// Shared by real and demo play; stopping the demo autopilot keeps it from calling this again
    /// while the bird falls.
    /// </summary>
    public void OnBirdCriticalHit() {
        StopCoroutine("BirdDemoProc");
        StartCoroutine(BirdDieProc());
    }

    /// <summary>
    /// Records whether this was a real round before clearing `state`; demo deaths skip the score
    /// panel and payout. The score is read before the waits, so the death animation adds no time
    /// points.
    /// </summary>
    IEnumerator BirdDieProc() {
        bool playing = (state == OperationState.Playing);
        state = OperationState.None;
        StopCoroutine("BirdMoveProc");
        StopCoroutine("SpawnProc");
        StopCoroutine("FlowProc");
        StopCoroutine("BackgroundProc");
        audio.Stop();
        CancelItem();
        bird.Die();
        flowSpeed = 0;
        OneShotSound.Play(birdDie);
        int score = CalcScore();
        scorePanel.SetContents(score, (int)(Time.time - startTime));
        yield return new WaitForSeconds(birdDie.length * 0.8f);
        OneShotSound.Play(gameOver);
        if (playing) {
            scorePanel.gameObject.SetActive(true);
            yield return new WaitForSeconds(gameOver.length);
            // The divisor is the chosen value times 1000. With a ticket value of 2 and a score of
            // 4500, `pendingRewards` is 4500 / 2000 = 2.
            pendingRewards = score / RewardValueByIndex(rewardMode.backValue == 0 ? ticketValue.backValue : capsuleValue.backValue);
            if (pendingRewards > 0 && trialMode.backValue == 0) {
                if (rewardMode.backValue == 0) {
                    USBIO.EjectTickets(0, pendingRewards);
                }
                else {
                    USBIO.EjectCoins(0, pendingRewards);
                }
                ejecting.gameObject.SetActive(true);
                state = OperationState.Ejecting;
                // Ejecting ends here without a reset; `Update` resets once the board has paid
                // everything.
                yield break;
            }
        }
        StartCoroutine(ResetGameProc());
    }

    /// <summary>
    /// Every enemy in the flow is swapped for the enemy at the same index in the current set,
    /// keeping its position and serial. Items are carried over as they are. The index must be
    /// valid in both the cloud and fruit arrays.
    /// </summary>
    void ReplaceEnemies() {
        // A new set is built because `flow` is being enumerated and cannot be modified in the
        // loop; items are kept as the same objects.
        HashSet<FlowObject> converted = new HashSet<FlowObject>();
        foreach (var i in flow) {
            if (i is Item) {
                converted.Add(i);
                continue;
            }
            FlowObject j = ObjectPool.Allocate<FlowObject>(enemies[i.index]);
            j.transform.position = i.transform.position;
            j.serial = i.serial;
            converted.Add(j);
            ObjectPool.Recycle<FlowObject>(i);
        }
        flow.Clear();
        flow = converted;
    }

    /// <summary>
    /// Undoes every item effect: cloud enemies, normal speed, note run, bird visuals and
    /// `birdSafe`.
    /// </summary>
    void ClearItem() {
        if (enemies != cloudEnemies) {
            enemies = cloudEnemies;
            ReplaceEnemies();
        }
        flowSpeed = flowSpeedNormal;
        noteIndex = 0;
        bird.ClearEffects();
        birdSafe = false;
    }

    /// <summary>
    /// After an effect expires, `EndSudden` is scheduled 0.5 s ahead; while it is pending,
    /// `OnBirdHitCloud` ignores hits, giving a short grace period.
    /// </summary>
    void OnItemExpire() {
        ClearItem();
        CancelInvoke("OnItemExpire");
        Invoke("EndSudden", 0.5f);
    }

    /// <summary>
    /// Has no body; it serves only as the `Invoke` marker that `IsInvoking` checks.
    /// </summary>
    void EndSudden() {}

    /// <summary>
    /// Clears the current effect at once, with no grace period, before a new item takes over.
    /// </summary>
    void CancelItem() {
        CancelInvoke("OnItemExpire");
        ClearItem();
    }

    /// <summary>
    /// Each Enable method restarts the single expiry timer, so a newer item always gets the full
    /// `itemDuration`.
    /// </summary>
    void EnableFruitEnemies() {
        if (enemies != fruitEnemies) {
            enemies = fruitEnemies;
            ReplaceEnemies();
        }
        CancelInvoke("OnItemExpire");
        Invoke("OnItemExpire", itemDuration);
    }

    void EnableStealth() {
        bird.SetStealthEffect();
        CancelInvoke("OnItemExpire");
        Invoke("OnItemExpire", itemDuration);
    }

    void EnableLightning() {
        bird.SetLightningEffect();
        CancelInvoke("OnItemExpire");
        Invoke("OnItemExpire", itemDuration);
    }

    void EnableFlower() {
        bird.SetFlowerEffect();
        // Fast flow speed doubles as the flower flag that `OnBirdHitCloud` checks.
        flowSpeed = flowSpeedFast;
        CancelInvoke("OnItemExpire");
        Invoke("OnItemExpire", itemDuration);
    }

    /// <summary>
    /// Dispatches on the item's name; unknown names do nothing. Leaf, flower, lightning and fruit
    /// each clear the previous effect first, so only one effect is active at a time.
    /// </summary>
    public void SetItem(string item) {
        switch (item) {
            case "ItemHeart":
                // Going past `maxRevivals` wraps the hearts back to zero for a 3000-point bonus.
                // With a max of 3, a fourth heart leaves 0 hearts and adds 3000.
                if (++revivals > maxRevivals) {
                    revivals = 0;
                    points += 3000;
                    bird.ShowTip(BirdTip.Perfect);
                }
                bird.CryOnce();
                OneShotSound.Play(birdGotHeart);
                bird.SetHearts(revivals);
                break;
            case "ItemMusic":
                // The background music stays low until `OnBirdFinishSong` reports a complete song
                // or a reset sets the volume back.
                audio.volume = bgmVolumeLow;
                bird.Sing();
                break;
            case "ItemLeaf":
                CancelItem();
                EnableStealth();
                points += 500;
                birdSafe = true;
                OneShotSound.Play(birdGotLeaf);
                break;
            case "ItemFlower":
                CancelItem();
                EnableFlower();
                birdSafe = true;
                OneShotSound.Play(birdCheer);
                break;
            case "ItemLightning":
                CancelItem();
                EnableLightning();
                points += 500;
                birdSafe = true;
                OneShotSound.Play(birdGotLightning);
                break;
            case "ItemFruit":
                CancelItem();
                EnableFruitEnemies();
                birdSafe = true;
                OneShotSound.Play(birdGotFruit);
                break;
        }
    }

    /// <summary>
    /// Awards 500 points whether or not the song completed; the volume is restored only on
    /// completion.
    /// </summary>
    public void OnBirdFinishSong(bool complete) {
        if (complete) {
            audio.volume = bgmVolumeNormal;
        }
        points += 500;
    }

    /// <summary>
    /// With fast flow the cloud is repelled for points. Otherwise a heart absorbs the hit, or the
    /// run ends when none are left.
    /// </summary>
    public void OnBirdHitCloud(EnemyCloud enemy) {
        if (IsInvoking("EndSudden")) {
            return;
        }
        if (flowSpeed == flowSpeedFast) {
            enemy.Repel();
            // A serial at most one above the last repelled one continues the run, and a pair
            // member (difference 0) also counts. For example, last 4 then 5 advances the note,
            // while last 4 then 8 restarts at note 0.
            if (enemy.serial - repelledSerial <= 1) {
                noteIndex = (noteIndex + 1) % 7;
            } else {
                noteIndex = 0;
            }
            OneShotSound.Play(notes[noteIndex]);
            points += 100;
            repelledSerial = enemy.serial;
            // Reaching the seventh note earns 3000 points on top of the 100 for the hit.
            if (noteIndex == 6) {
                points += 3000;
                bird.ShowTip(BirdTip.Perfect);
                OneShotSound.Play(birdCheer);
            }
        }
        else if (revivals > 0) {
            --revivals;
            bird.SetHearts(revivals);
            enemy.Jerk();
            bird.CryOnce();
            OneShotSound.Play(birdHit);
        }
        else {
            OnBirdCriticalHit();
        }
    }

    /// <summary>
    /// The cut ring is parented to the fruit so it scrolls with it. Its scale runs from 0.6 for
    /// index 0 to 1 for the last fruit; with five fruits, index 2 gives 0.8.
    /// </summary>
    public void OnBirdHitFruit(EnemyFruit enemy) {
        enemy.Cut();
        Transform ring = ObjectPool.Allocate<Transform>(cutting);
        ring.transform.parent = enemy.transform;
        ring.transform.localPosition = Vector3.zero;
        ring.localScale = Mathf.Lerp(0.6f, 1, (float)enemy.index / (fruitEnemies.Length - 1)) * Vector3.one;
        points += 100;
        OneShotSound.Play(fruitCut);
    }

    public void OnLightningHitCloud(EnemyCloud enemy) {
        enemy.Burn();
        OneShotSound.Play(cloudStruck);
    }

    /// <summary>
    /// Loops a day phase and a night phase, each `sceneDuration` long. A fast reverse scroll
    /// (`speedFactor` -20) lasts two `switchDuration`s around the change of sprites and music.
    /// `nightBgs` is indexed with a counter that wraps at `dayBgs.Length`, so it needs at least as
    /// many entries.
    /// </summary>
    IEnumerator BackgroundProc() {
        top.Reset();
        bottom.Reset();
        background.Reset();
        Color dark = Color.white * 0.5f;
        int imageIdx = 0;
        int musicIdx = 0;
        background.speedFactor = 0.5f;
        while (true) {
            audio.clip = bgms[musicIdx];
            audio.Play();
            background.SetSprite(dayBgs[imageIdx]);
            top.SetSprite(dayTops[UnityEngine.Random.Range(0, dayTops.Length)]);
            fixedBg.sprite = dayFixed;
            top.SetColor(Color.white);
            background.SetColor(Color.white);
            fixedBg.color = Color.white;
            yield return new WaitForSeconds(switchDuration);
            background.speedFactor = 0.5f;
            // Every scene switch after the first pays 500 points with a tip.
            if (switches > 0) {
                points += 500;
                bird.ShowTip(BirdTip.Fair);
            }
            // `switchDuration` + this wait + `fadeDuration` add up to `sceneDuration` for the day
            // phase.
            yield return new WaitForSeconds(sceneDuration - switchDuration - fadeDuration);
            var it = Utilities.Animate(fadeDuration, p => {
                Color c = Color.Lerp(Color.white, dark, p);
                top.SetColor(c);
                background.SetColor(c);
                fixedBg.color = c;
            });
            while (it.MoveNext()) {
                yield return null;
            }
            // Night sprites replace the darkened day sprites at full color, while the fixed
            // backdrop fades back up from half brightness.
            background.SetSprite(nightBgs[imageIdx]);
            top.SetSprite(nightTop);
            fixedBg.sprite = nightFixed;
            top.SetColor(Color.white);
            background.SetColor(Color.white);
            it = Utilities.Animate(fadeDuration, p => {
                Color c = Color.Lerp(dark, Color.white, p);
                fixedBg.color = c;
            });
            while (it.MoveNext()) {
                yield return null;
            }
            yield return new WaitForSeconds(sceneDuration - fadeDuration - switchDuration);
            OneShotSound.Play(sceneSwitch);
            background.speedFactor = -20;
            yield return new WaitForSeconds(switchDuration);
            imageIdx = (imageIdx + 1) % dayBgs.Length;
            musicIdx = (musicIdx + 1) % bgms.Length;
            ++switches;
        }
    }

    /// <summary>
    /// Blacks out the screen while `rules.json` loads from StreamingAssets, then continues setup in
    /// `Init`.
    /// </summary>
    IEnumerator LoadRulesProc() {
        (fader.renderer as SpriteRenderer).color = Color.black;
        string path = Application.streamingAssetsPath + "/rules.json";
        var source = new WWW(path);
        while (!source.isDone) {
            yield return null;
        }
        rules = new JSONObject(source.text);
        Init();
    }

    /// <summary>
    /// Disabling the component holds back `Start` and `Update` until `Init` enables it; the loading
    /// coroutine still runs while the component is disabled.
    /// </summary>
    void Awake() {
        it = this;
        OneShotSound.Init(oneShotSound);
        Screen.showCursor = false;
        strings = new JSONObject(stringResources.text);
        enabled = false;
        StartCoroutine(LoadRulesProc());
    }

    void Init() {
        keyFire1.pcKey = (KeyCode)10;
        keyFire2.pcKey = (KeyCode)23;
        keyFire3.pcKey = KeyCode.JoystickButton0;
        // Failures to open the board are swallowed; the banner below signals that the board is
        // missing, and the game runs without it.
        try {
            USBIO.Open();
        } catch {
        }
        if (!USBIO.IsOpen()) {
            banner.gameObject.SetActive(true);
        }
        InitOptions();
        StartCoroutine(SaveProc());
        Vector3 pos = sideHints.transform.position;
        // Places the side hints on the left edge of the visible area: half the orthographic width
        // to the left of center.
        pos.x = -camera.orthographicSize * camera.aspect;
        sideHints.transform.position = pos;
        // Enabling here triggers `Start`, so the first `ResetGame` runs only after the options
        // exist.
        enabled = true;
    }

    void Start() {
        ResetGame();
    }

    /// <summary>
    /// Flushes stored credits every five seconds so a sudden power loss loses little.
    /// </summary>
    IEnumerator SaveProc() {
        while (true) {
            yield return new WaitForSeconds(5);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// `state` is set to `None` first so input and coins cannot start anything during the fade-out.
    /// </summary>
    IEnumerator ResetGameProc() {
        state = OperationState.None;
        IEnumerator it = fader.FadeOut(faderTime);
        while (it.MoveNext()) {
            yield return null;
        }
        ResetGame();
    }

    void ResetGame() {
        // Ends any run, demo, payout wait or background cycle that is still going.
        StopAllCoroutines();
        // The periodic save outlives every reset; it is started by name so that a power-down can
        // stop it.
        StartCoroutine("SaveProc");
        bird.CancelVoice();
        OneShotSound.ClearAll();
        StartCoroutine(fader.FadeIn(faderTime));
        audio.volume = bgmVolumeNormal;
        audio.clip = bgms[0];
        audio.Play();
        ejecting.gameObject.SetActive(false);
        ejectionError.gameObject.SetActive(false);
        state = OperationState.Idle;
        // Refreshes the credit displays and, if lives are stored, moves the machine straight from
        // `Idle` to `Ready`.
        PumpCoins(0);
        scorePanel.gameObject.SetActive(false);
        cover.gameObject.SetActive(true);
        scoreHint.gameObject.SetActive(false);
        // With no lives: trial mode grants one play's worth of coins. Otherwise the demo starts
        // only when no partial coins are waiting.
        if (PlayerPrefs.GetInt("Lives", 0) == 0) {
            if (trialMode.backValue == 1) {
                PumpCoins(coinsPerPlay.backValue);
            } else if (PlayerPrefs.GetInt("PendingCoins", 0) == 0) {
                StartCoroutine("DemoProc");
            }
        }
    }

    /// <summary>
    /// After five idle seconds, plays a 15-second autopiloted run on random day or night scenery
    /// without `BackgroundProc`, so there are no scene switches. It then resets, which schedules
    /// the next demo. A coin in `Idle` stops it by name before it starts.
    /// </summary>
    IEnumerator DemoProc() {
        yield return new WaitForSeconds(5);
        state = OperationState.Demo;
        IEnumerator it = fader.FadeOut(faderTime);
        while (it.MoveNext()) {
            yield return null;
        }
        cover.gameObject.SetActive(false);
        enemies = cloudEnemies;
        revivals = 1;
        switches = 0;
        points = 0;
        distance = 0;
        repelledSerial = -10;
        noteIndex = 0;
        flowSpeed = flowSpeedNormal;
        birdSafe = false;
        background.Reset();
        top.Reset();
        bottom.Reset();
        fixedBg.color = Color.white;
        if (UnityEngine.Random.value < 0.5f) {
            background.SetSprite(dayBgs[UnityEngine.Random.Range(0, dayBgs.Length)]);
            top.SetSprite(dayTops[UnityEngine.Random.Range(0, dayTops.Length)]);
            fixedBg.sprite = dayFixed;
        } else {
            background.SetSprite(nightBgs[UnityEngine.Random.Range(0, nightBgs.Length)]);
            top.SetSprite(nightTop);
            fixedBg.sprite = nightFixed;
        }
        StartCoroutine("FlowProc");
        StartCoroutine("SpawnProc");
        StartCoroutine("BirdDemoProc");
        StartCoroutine(fader.FadeIn(faderTime));
        yield return new WaitForSeconds(15);
        it = fader.FadeOut(faderTime);
        while (it.MoveNext()) {
            yield return null;
        }
        ResetGame();
    }

    /// <summary>
    /// Returns a center that is the midpoint lowered by half of `minGap`, or NaN when the band is
    /// too narrow; width is the whole band. With top 3, bottom 0 and `birdArch` 1, `minGap` is 1.2
    /// and the center is 0.9.
    /// </summary>
    Gap PassPoint(float top, float bottom) {
        float minGap = birdArch + 0.2f;
        float gap = top - bottom;
        float center = gap > minGap ? (top + bottom - minGap) * 0.5f : float.NaN;
        return new Gap(center, gap);
    }

    /// <summary>
    /// Only enemies not more than 0.5 behind the bird count. The first two are treated as a pair
    /// when their serials match; otherwise only the first is considered. Each enemy's blocked zone
    /// is its radius plus half a hop, and the target is the center of the widest remaining gap.
    /// With no enemies, the midpoint between `birdTop` and `birdBottom` is used; with no usable
    /// gap, the result is 0.
    /// </summary>
    float CalcTarget() {
        List<Gap> gaps = new List<Gap>();
        FlowObject[] objects = (from o in flow where o.GetType() != typeof(Item) && o.transform.position.x - bird.transform.position.x > -0.5f select o).ToArray();
        if (objects.Length == 0) {
            gaps.Add(new Gap((birdTop + birdBottom) * 0.5f, 1));
        }
        else if (objects.Length >= 2 && objects[0].serial == objects[1].serial) {
            // With an item active, hits are harmless or rewarding, so the autopilot aims at the
            // enemies themselves.
            if (birdSafe) {
                gaps.Add(new Gap(objects[0].transform.position.y, 1));
                gaps.Add(new Gap(objects[1].transform.position.y, 1));
            }
            else {
                float upper = objects[0].transform.position.y;
                float upperHalf = (objects[0].collider2D as CircleCollider2D).radius + birdArch * 0.5f;
                float lower = objects[1].transform.position.y;
                float lowerHalf = (objects[1].collider2D as CircleCollider2D).radius + birdArch * 0.5f;
                Gap gap = PassPoint(birdTop, upper + upperHalf);
                if (!float.IsNaN(gap.center)) {
                    gaps.Add(gap);
                }
                gap = PassPoint(upper - upperHalf, lower + lowerHalf);
                if (!float.IsNaN(gap.center)) {
                    gaps.Add(gap);
                }
                gap = PassPoint(lower - lowerHalf, birdBottom);
                if (!float.IsNaN(gap.center)) {
                    gaps.Add(gap);
                }
            }
        }
        else {
            if (birdSafe) {
                gaps.Add(new Gap(objects[0].transform.position.y, 1));
            } else {
                float upper = objects[0].transform.position.y;
                float upperHalf = (objects[0].collider2D as CircleCollider2D).radius + birdArch * 0.5f;
                Gap gap = PassPoint(birdTop, upper + upperHalf);
                if (!float.IsNaN(gap.center)) {
                    gaps.Add(gap);
                }
                gap = PassPoint(upper - upperHalf, birdBottom);
                if (!float.IsNaN(gap.center)) {
                    gaps.Add(gap);
                }
            }
        }
        // Ties keep list order because LINQ's orderby is stable, so equal widths favour the upper
        // gap.
        return gaps.Count == 0 ? 0 : (from t in gaps orderby t.width descending select t.center).First();
    }

    /// <summary>
    /// Autopilot for the demo: it holds a virtual fire button while the bird is below the target
    /// and releases it above. `BirdMoveProc` is restarted only when that choice flips, the same way
    /// `Update` does on a press or release.
    /// </summary>
    IEnumerator BirdDemoProc() {
        bird.Reset();
        bird.SetRandomCostume();
        bird.SetHearts(revivals);
        bird.ArrangeHearts();
        float z = bird.transform.position.z;
        bird.transform.position = new Vector3(-2, 0, z);
        StartCoroutine("BirdMoveProc", false);
        bool oldBoost = false;
        while (true) {
            float altitude = bird.transform.position.y;
            if (altitude < birdBottom || altitude > birdTop) {
                OnBirdCriticalHit();
                break;
            }
            float target = CalcTarget();
            bool boost = bird.transform.position.y < target;
            if (boost != oldBoost) {
                StopCoroutine("BirdMoveProc");
                StartCoroutine("BirdMoveProc", boost);
                bird.SetFlutter(boost);
                oldBoost = boost;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Resets all run fields while `state` is `None`, then starts the round coroutines behind the
    /// fade. `BirdEnterProc` sets `Playing` when the bird is in place.
    /// </summary>
    IEnumerator StartGameProc() {
        state = OperationState.None;
        audio.volume = bgmVolumeNormal;
        cover.gameObject.SetActive(false);
        enemies = cloudEnemies;
        revivals = 1;
        switches = 0;
        points = 0;
        distance = 0;
        repelledSerial = -10;
        noteIndex = 0;
        flowSpeed = flowSpeedNormal;
        birdSafe = false;
        IEnumerator it = fader.FadeOut(faderTime);
        while (it.MoveNext()) {
            yield return null;
        }
        StartCoroutine("BackgroundProc");
        StartCoroutine("FlowProc");
        StartCoroutine("SpawnProc");
        StartCoroutine("BirdEnterProc");
        StartCoroutine(fader.FadeIn(faderTime));
    }

    /// <summary>
    /// Adds coins to the stored remainder and turns each full set into lives. With 3 coins per
    /// play, 2 lives per play, 2 stored and 2 inserted: 4 coins give one set, so 2 lives and 1 coin
    /// remain, shown as "1/3". Only `Idle` or `Demo` can become `Ready`. The old state is returned
    /// so the caller knows what to interrupt.
    /// </summary>
    OperationState PumpCoins(int inserted) {
        int pendingCoins = PlayerPrefs.GetInt("PendingCoins", 0) + inserted;
        int lives = PlayerPrefs.GetInt("Lives", 0) + pendingCoins / coinsPerPlay.backValue * livesPerPlay.backValue;
        pendingCoins %= coinsPerPlay.backValue;
        PlayerPrefs.SetInt("Lives", lives);
        PlayerPrefs.SetInt("PendingCoins", pendingCoins);
        livesNum.text = lives.ToString();
        coinsNum.text = pendingCoins.ToString() + '/' + coinsPerPlay.backValue;
        OperationState oldState = state;
        if (state == OperationState.Idle || state == OperationState.Demo) {
            if (lives > 0) {
                state = OperationState.Ready;
            }
        }
        insertCoin.gameObject.SetActive(state == OperationState.Idle || state == OperationState.Demo);
        pressToStart.gameObject.SetActive(state == OperationState.Ready);
        return oldState;
    }

    /// <summary>
    /// Adds ten points per second since `startTime` to the item and event points, never going below
    /// 0.
    /// </summary>
    int CalcScore() {
        return Mathf.Max(0, points + (int)((Time.time - startTime) * 10));
    }

    /// <summary>
    /// Run with `boost` set, the bird rises at `birdSpeed` until this is stopped. Otherwise it
    /// makes a parabolic hop of height `birdArch`, then falls at `birdSpeed`. The hop lasts 4 ×
    /// `birdArch` / `birdSpeed`; with an arch of 1 and a speed of 2 that is 2 s, peaking at p =
    /// 0.5.
    /// </summary>
    IEnumerator BirdMoveProc(bool boost) {
        if (boost) {
            while (true) {
                yield return null;
                bird.transform.Translate(0, birdSpeed * Time.deltaTime, 0);
            }
        }
        // x and z are captured once, so the hop changes only the height.
        Vector3 pos = bird.transform.position;
        float origin = pos.y;
        var it = Utilities.Animate(4 * birdArch / birdSpeed, p => {
            pos.y = origin + (1 - Mathf.Pow(p * 2 - 1, 2)) * birdArch;
            bird.transform.position = pos;
        });
        while (it.MoveNext()) {
            yield return null;
        }
        while (true) {
            yield return null;
            bird.transform.Translate(0, -birdSpeed * Time.deltaTime, 0);
        }
    }

    void Update() {
        // Coins from the keyboard key and from the board are counted together and also added to a
        // running `InsertedCoins` total.
        int ins = (Input.GetKeyDown(keyCoin) ? 1 : 0) + USBIO.GetInsertedCoins(0);
        if (ins > 0) {
            OperationState oldState = PumpCoins(ins);
            PlayerPrefs.SetInt("InsertedCoins", PlayerPrefs.GetInt("InsertedCoins", 0) + ins);
            OneShotSound.Play(coinSound);
            switch (oldState) {
                case OperationState.Idle:
                    // An idle coin cancels the demo that is still waiting to start; `PumpCoins`
                    // has already switched to `Ready` if a full play was bought.
                    StopCoroutine("DemoProc");
                    break;
                case OperationState.Demo:
                    // A coin during the demo fades out and resets, and that reset's `PumpCoins(0)`
                    // then shows `Ready`.
                    StartCoroutine(ResetGameProc());
                    break;
            }
        }
        // The operator menu opens only when no game or payout is running and no menu is open.
        if (keySetup.Down(-1) && InputStack.Check()) {
            if (state == OperationState.Idle || state == OperationState.Demo || state == OperationState.Ready) {
                setupUi.gameObject.SetActive(true);
            } else {
                setupTip.Show();
            }
        }
        switch (state) {
            case OperationState.Playing:
                scoreNum.text = CalcScore().ToString();
                float altitude = bird.transform.position.y;
                // Leaving the band between `birdBottom` and `birdTop` ends the round the same way
                // an unprotected hit does.
                if (altitude < birdBottom || altitude > birdTop) {
                    OnBirdCriticalHit();
                    break;
                }
                if (InputStack.Check()) {
                    if (keyFire1.Down() || keyFire2.Down() || keyFire3.Down()) {
                        StopCoroutine("BirdMoveProc");
                        StartCoroutine("BirdMoveProc", true);
                        bird.SetFlutter(true);
                    } else if (keyFire1.Up() || keyFire2.Up() || keyFire3.Up()) {
                        StopCoroutine("BirdMoveProc");
                        StartCoroutine("BirdMoveProc", false);
                        bird.SetFlutter(false);
                    }
                }
                break;
            case OperationState.Ready:
                if (InputStack.Check()) {
                    if (keyFire1.Down() || keyFire2.Down() || keyFire3.Down()) {
                        // Starting a round spends one stored life before the fade begins.
                        int lives = PlayerPrefs.GetInt("Lives", 0) - 1;
                        PlayerPrefs.SetInt("Lives", lives);
                        livesNum.text = lives.ToString();
                        pressToStart.gameObject.SetActive(false);
                        StartCoroutine(StartGameProc());
                    }
                    if (Input.GetKeyDown(KeyCode.Escape)) {
                        print("quit");
                        Application.Quit();
                    }
                }
                break;
            case OperationState.Demo:
                if (keyFire1.Down() || keyFire2.Down() || keyFire3.Down()) {
                    if (InputStack.Check()) {
                        StartCoroutine(ResetGameProc());
                    }
                }
                break;
            case OperationState.Ejecting:
                if (rewardMode.backValue == 0 ? USBIO.GetTicketEjectionError(0) : USBIO.GetCoinEjectionError(0)) {
                    ejecting.gameObject.SetActive(false);
                    ejectionError.gameObject.SetActive(true);
                    state = OperationState.EjectionError;
                } else {
                    // The count read from the board on each frame is added to the `EjectedRewards`
                    // total and taken off `pendingRewards`, floored at zero.
                    int ejected = rewardMode.backValue == 0 ? USBIO.GetEjectedTickets(0) : USBIO.GetEjectedCoins(0);
                    PlayerPrefs.SetInt("EjectedRewards", PlayerPrefs.GetInt("EjectedRewards", 0) + ejected);
                    pendingRewards = Mathf.Max(pendingRewards - ejected, 0);
                    if (pendingRewards == 0) {
                        ejecting.gameObject.SetActive(false);
                        StartCoroutine(ResetGameProc());
                    }
                }
                break;
            case OperationState.EjectionError:
                // Pressing fire after an error asks the board again for everything still pending.
                if (keyFire1.Down() || keyFire2.Down() || keyFire3.Down()) {
                    if (rewardMode.backValue == 0) {
                        USBIO.EjectTickets(0, pendingRewards);
                    } else {
                        USBIO.EjectCoins(0, pendingRewards);
                    }
                    ejectionError.gameObject.SetActive(false);
                    ejecting.gameObject.SetActive(true);
                    state = OperationState.Ejecting;
                }
                break;
        }
        // On power-down the periodic save is stopped, and a final save is made before quitting.
        if (USBIO.CheckPowerDown()) {
            StopCoroutine("SaveProc");
            PlayerPrefs.Save();
            Application.Quit();
        }
    }

    /// <summary>
    /// Writes the stored value back clamped into [min, max], using `dflt` when the key is missing.
    /// </summary>
    void ValidatePref(string name, int min, int max, int dflt) {
        PlayerPrefs.SetInt(name, Mathf.Clamp(PlayerPrefs.GetInt(name, dflt), min, max));
    }

    /// <summary>
    /// Converts an option value into points per reward; for example, 3 gives 3000.
    /// </summary>
    public static int RewardValueByIndex(int index) {
        return index * 1000;
    }

    void InitOptions() {
        // These three keys are overwritten with fixed values on every start, before the options
        // that use them are built.
        PlayerPrefs.SetInt("TrialMode", 1);
        PlayerPrefs.SetInt("TicketValue", 100);
        PlayerPrefs.SetInt("CapsuleValue", 100);
        coinsPerPlay = new IntOption("CoinsPerPlay", 1, 10, 1);
        livesPerPlay = new IntOption("LivesPerPlay", 1, 10, 1);
        rewardMode = new IntOption("RewardMode", 0, 1, 0);
        ticketValue = new IntOption("TicketValue", 1, 100, 10);
        capsuleValue = new IntOption("CapsuleValue", 1, 100, 10);
        trialMode = new IntOption("TrialMode", 0, 1, 0);
        ValidatePref("Lives", 0, int.MaxValue, 0);
        ValidatePref("PendingCoins", 0, int.MaxValue, 0);
        coinsIcon.gameObject.SetActive(coinsPerPlay.backValue > 1);
        trialModeHint.gameObject.SetActive(trialMode.backValue == 1);
        // Both hint arrays are indexed by `rewardMode` (0 or 1), so each needs two sprites.
        ejecting.sprite = EjectingHints[rewardMode.backValue];
        ejectionError.sprite = EjectionErrorHints[rewardMode.backValue];
        // Tickets get a 4-unit ejection timeout and the other mode gets 8.
        USBIO.ejectionTimeout = rewardMode.backValue == 0 ? 4 : 8;
    }

    void OnApplicationQuit() {
        USBIO.Close();
    }

    /// <summary>
    /// `PumpCoins(0)` recomputes lives and the remainder under the new coins-per-play before the
    /// reset.
    /// </summary>
    public void UpdateCoinsPerPlay() {
        PumpCoins(0);
        coinsIcon.gameObject.SetActive(coinsPerPlay.backValue > 1);
        ResetGame();
    }

    /// <summary>
    /// A trial-mode change forces a reset only in `Demo` or `Ready`; any change to the other five
    /// options applies all of them together and always resets.
    /// </summary>
    public void OnOptionsFinish() {
        bool needsReset = false;
        if (trialMode.dirty) {
            trialMode.Apply();
            trialModeHint.gameObject.SetActive(trialMode.backValue == 1);
            switch (state) {
                case OperationState.Demo:
                case OperationState.Ready:
                    needsReset = true;
                    break;
            }
        }
        if (coinsPerPlay.dirty || livesPerPlay.dirty || rewardMode.dirty || ticketValue.dirty || capsuleValue.dirty) {
            coinsPerPlay.Apply();
            livesPerPlay.Apply();
            rewardMode.Apply();
            ticketValue.Apply();
            capsuleValue.Apply();
            coinsIcon.gameObject.SetActive(coinsPerPlay.backValue > 1);
            ejecting.sprite = EjectingHints[rewardMode.backValue];
            ejectionError.sprite = EjectionErrorHints[rewardMode.backValue];
            USBIO.ejectionTimeout = rewardMode.backValue == 0 ? 4 : 8;
            needsReset = true;
        }
        if (needsReset) {
            ResetGame();
        }
    }

    /// <summary>
    /// In trial mode the cleared data is topped up with one play's worth of coins; otherwise the
    /// displays are only refreshed.
    /// </summary>
    public void OnDataReset() {
        PumpCoins(trialMode.backValue == 1 ? coinsPerPlay.backValue : 0);
    }
}
