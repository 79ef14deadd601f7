// The scenes as the Unity editor would have saved them, built in code as the host's part: every
// object, every inspector field and the layer matrix. Art and sound are blank placeholders: named
// sprites with a size and named clips with a length.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Program loads "Preface" when given no argument, and BuildPreface passes "Game" on as nextLevel,
/// so a scene renamed here must be renamed in those strings as well.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        World.RegisterScene("Preface", BuildPreface);
        World.RegisterScene("Game", BuildGame);
        World.RegisterScene("KeyCode", BuildKeyCode);
    }

    /// <summary>
    /// Placeholder art with a size in world units; the stub SpriteRenderer reports that size as its
    /// bounds. A sprite given no size is 1 by 1.
    /// </summary>
    static Sprite Art(string name, float width = 1, float height = 1) { return new Sprite(name, width, height); }

    /// <summary>
    /// Numbers the frames from 0: Arts("cloth", 2) gives cloth_0 and cloth_1, each 1 by 1.
    /// </summary>
    static Sprite[] Arts(string name, int count) { return Enumerable.Range(0, count).Select(i => Art(name + "_" + i)).ToArray(); }

    /// <summary>
    /// Placeholder sound; a clip given no length lasts 0.5 seconds.
    /// </summary>
    static AudioClip Clip(string name, float length = 0.5f) { return new AudioClip(name, length); }

    /// <summary>
    /// x and y are local to parent, or world coordinates when parent is null, and z is always 0;
    /// passing active false hides the object and, through activeInHierarchy, everything later put
    /// under it.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// A null sprite makes a renderer that Program.Show skips until a sprite is assigned.
    /// </summary>
    static SpriteRenderer Spr(string name, Transform parent, float x, float y, Sprite sprite, bool active = true)
    {
        var r = Obj(name, parent, x, y, active).AddComponent<SpriteRenderer>();
        r.sprite = sprite;
        return r;
    }

    /// <summary>
    /// Text objects also get a TextSprite on the "UI" sorting layer; Program.Show skips a text that
    /// is still empty.
    /// </summary>
    static TextMesh Text(string name, Transform parent, float x, float y, string text)
    {
        var go = Obj(name, parent, x, y);
        var mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        var sorting = go.AddComponent<TextSprite>();
        sorting.sortingLayer = "UI";
        return mesh;
    }

    /// <summary>
    /// Fills the public field named skin by reflection, so T must declare one: otherwise GetField
    /// returns null and SetValue throws a NullReferenceException. Each UI starts inactive at the
    /// root.
    /// </summary>
    static T Ui<T>(string name, GUISkin skin) where T : MonoBehaviour
    {
        var ui = Obj(name, null, 0, 0, false).AddComponent<T>();
        ui.GetType().GetField("skin").SetValue(ui, skin);
        return ui;
    }

    /// <summary>
    /// Only the Preface holder starts active; both warning screens are built hidden.
    /// </summary>
    static void BuildPreface()
    {
        var preface = Obj("Preface").AddComponent<Preface>();
        preface.warningZh = Spr("WarningZh", null, 0, 0, Art("warning_zh", 16, 9), false);
        preface.warningEn = Spr("WarningEn", null, 0, 0, Art("warning_en", 16, 9), false);
        preface.nextLevel = "Game";
    }

    static void BuildKeyCode()
    {
        // The GUIText gives this scene a renderer that Program.Show prints by its text.
        var go = Obj("KeyCode");
        go.AddComponent<GUIText>();
        go.AddComponent<ShowKeyCode>();
    }

    static void BuildGame()
    {
        // Layer numbers come from the stub LayerMask, which numbers names on first request. If no
        // layer was asked for before, Default is 0, Bird 1, StealthBird 2, Enemy 3, Item 4 and
        // Lightning 5.
        int birdLayer = LayerMask.NameToLayer("Bird"), stealthLayer = LayerMask.NameToLayer("StealthBird");
        int enemyLayer = LayerMask.NameToLayer("Enemy"), itemLayer = LayerMask.NameToLayer("Item");
        int lightningLayer = LayerMask.NameToLayer("Lightning");
        // Each call ignores the pair in both orders. Bird still collides with Enemy and Item, and
        // StealthBird with Item. The stealth bird passes through enemies. Enemies pass through one
        // another, and items pass through items and enemies. Lightning can touch enemies but not
        // birds or items.
        Physics2D.IgnoreLayerCollision(stealthLayer, enemyLayer);
        Physics2D.IgnoreLayerCollision(enemyLayer, enemyLayer);
        Physics2D.IgnoreLayerCollision(itemLayer, itemLayer);
        Physics2D.IgnoreLayerCollision(itemLayer, enemyLayer);
        Physics2D.IgnoreLayerCollision(lightningLayer, itemLayer);
        Physics2D.IgnoreLayerCollision(lightningLayer, birdLayer);
        Physics2D.IgnoreLayerCollision(lightningLayer, stealthLayer);

        // The camera object also carries Global. Camera.main in the stub is the first active
        // object with a Camera, and IoBoardTip centres its banner in that camera's pixelRect.
        var cam = Obj("Main Camera");
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioSource>();
        var g = cam.AddComponent<Global>();
        // One skin is shared by every UI built below.
        var skin = new GUISkin();

        // Prefabs are parked under an inactive holder, so that only their instances run.
        var prefabs = Obj("Prefabs", null, 0, 0, false).transform;
        var sound = Obj("OneShotSound", prefabs);
        sound.AddComponent<AudioSource>();
        g.oneShotSound = sound.AddComponent<OneShotSound>();
        // The stub Animator makes each state last one second.
        var cutting = Spr("Cutting", prefabs, 0, 0, Art("cutting_ring"));
        cutting.gameObject.AddComponent<Animator>();
        cutting.gameObject.AddComponent<Cutting>();
        g.cutting = cutting.transform;
        g.bonusHint = Spr("BonusHint", prefabs, 0, 0, null);
        g.bonusHint.gameObject.AddComponent<BonusHint>();
        // Four cloud and four fruit prefabs; i is both the enemy's index field and its slot in the
        // array.
        g.cloudEnemies = new FlowObject[4];
        g.fruitEnemies = new FlowObject[4];
        for (int i = 0; i < 4; i++)
        {
            var cloud = Obj("Cloud" + i, prefabs);
            cloud.layer = enemyLayer;
            // Enemy colliders have radius 0.5. While the cloud body stays kinematic, the stub's
            // Physics2D.Simulate leaves it in place.
            cloud.AddComponent<CircleCollider2D>().radius = 0.5f;
            var enemyCloud = cloud.AddComponent<EnemyCloud>();
            enemyCloud.index = i;
            enemyCloud.lightningStruck = Art("cloud_struck", 1.2f, 1);
            enemyCloud.body = Spr("Body", cloud.transform, 0, 0, Art("cloud_" + i, 1.2f, 1));
            enemyCloud.body.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
            g.cloudEnemies[i] = enemyCloud;

            var fruit = Obj("Fruit" + i, prefabs);
            fruit.layer = enemyLayer;
            fruit.AddComponent<CircleCollider2D>().radius = 0.5f;
            var enemyFruit = fruit.AddComponent<EnemyFruit>();
            enemyFruit.index = i;
            enemyFruit.frontPart = Spr("Front", fruit.transform, 0, 0, Art("fruit_" + i + "_front")).gameObject.AddComponent<Rigidbody2D>();
            enemyFruit.backPart = Spr("Back", fruit.transform, 0, 0, Art("fruit_" + i + "_back")).gameObject.AddComponent<Rigidbody2D>();
            // Both fruit halves start kinematic, so Physics2D.Simulate moves neither until
            // isKinematic is cleared.
            enemyFruit.frontPart.isKinematic = enemyFruit.backPart.isKinematic = true;
            g.fruitEnemies[i] = enemyFruit;
        }
        // Each kind string is the object's name and becomes Item.kind, which Global.SetItem takes.
        // The art name is its lower case, so "ItemHeart" uses "itemheart" at 0.6 by 0.6. The 0.3
        // radius is half that width.
        g.items = new[] { "ItemHeart", "ItemMusic", "ItemLeaf", "ItemFlower", "ItemLightning", "ItemFruit" }.Select(kind =>
        {
            var item = Spr(kind, prefabs, 0, 0, Art(kind.ToLowerInvariant(), 0.6f, 0.6f)).gameObject;
            item.layer = itemLayer;
            item.AddComponent<CircleCollider2D>().radius = 0.3f;
            var pickup = item.AddComponent<Item>();
            pickup.kind = kind;
            return (FlowObject)pickup;
        }).ToArray();

        // Day has two backgrounds and two tops, night has two backgrounds and one top, and the
        // strips below start on day variant 0.
        g.dayBgs = new[] { Art("day_bg_0", 20, 10), Art("day_bg_1", 20, 10) };
        g.nightBgs = new[] { Art("night_bg_0", 20, 10), Art("night_bg_1", 20, 10) };
        g.dayTops = new[] { Art("day_top_0", 20, 1), Art("day_top_1", 20, 1) };
        g.nightTop = Art("night_top", 20, 1);
        g.dayFixed = Art("day_fixed", 20, 10);
        g.nightFixed = Art("night_fixed", 20, 10);
        g.fixedBg = Spr("FixedBackground", null, 0, 0, g.dayFixed);
        // Background scrolls at half the speed factor of the top and bottom strips. The camera's
        // orthographic size of 5 makes the view span y -5 to 5, so the 1-high strips at 4.5 and
        // -4.5 fill its top and bottom edges.
        g.background = Strip("Background", 0, g.dayBgs[0], 0.5f);
        g.top = Strip("Top", 4.5f, g.dayTops[0], 1);
        g.bottom = Strip("Bottom", -4.5f, Art("bottom", 20, 1), 1);

        var cover = Obj("Cover").AddComponent<Cover>();
        // The three cover clouds sit at y 2, 0 and -2 and get speeds 0.5, 0.75 and 1.0.
        cover.clouds = Enumerable.Range(0, 3).Select(i =>
        {
            var cloud = Spr("CoverCloud" + i, cover.transform, 0, 2 - i * 2, Art("cover_cloud", 4, 2));
            cloud.gameObject.AddComponent<CoverCloud>().speed = 0.5f + i * 0.25f;
            return cloud.transform;
        }).ToArray();
        var title = Spr("Title", cover.transform, 0, 1, Art("title", 8, 3)).gameObject.AddComponent<ActionSway>();
        title.amplitude = 5;
        title.cycle = 3;
        Spr("Sun", cover.transform, 6, 3.5f, Art("sun", 2, 2)).gameObject.AddComponent<ActionRotate>().speed = 30;
        Spr("Note0", cover.transform, -3, -1, Art("note", 0.5f, 0.5f)).gameObject.AddComponent<Notes>();
        Spr("Note1", cover.transform, 3, -1, Art("note", 0.5f, 0.5f)).gameObject.AddComponent<Notes>();
        g.cover = cover.transform;

        // The prefab holder is passed so that the bird's heart is parked with the other prefabs.
        g.bird = BuildBird(g, prefabs, birdLayer, lightningLayer);

        var panel = Spr("ScorePanel", null, 0, 0, Art("score_panel", 8, 6));
        // The panel is deactivated before ScorePanel is added, so the panel and all its children
        // start hidden.
        panel.gameObject.SetActive(false);
        var scorePanel = g.scorePanel = panel.gameObject.AddComponent<ScorePanel>();
        // Banners good, great and super line up by index with thresholds 100, 300 and 1000.
        scorePanel.banners = new[] { "good", "great", "super" }.Select((b, i) => Spr("Banner" + i, panel.transform, 0, 2, Art("banner_" + b, 6, 1))).ToArray();
        scorePanel.thresholds = new[] { 100, 300, 1000 };
        scorePanel.score = Spr("Score", panel.transform, -2, 0.5f, Art("score_label"));
        scorePanel.time = Spr("Time", panel.transform, -2, -0.5f, Art("time_label"));
        scorePanel.scoreNum = Text("ScorePanelNum", panel.transform, 1, 0.5f, "");
        scorePanel.timeNum = Text("TimeNum", panel.transform, 1, -0.5f, "");

        // SideHints sits at the origin, so its children's positions are world positions. CoinsNum
        // sits under CoinsIcon at local (0.5, 0), which is world (1, 3.4).
        var sideHints = g.sideHints = Obj("SideHints").transform;
        Spr("LivesIcon", sideHints, 0.5f, 4, Art("lives_icon", 0.5f, 0.5f));
        g.livesNum = Text("LivesNum", sideHints, 1, 4, "0");
        g.coinsIcon = Spr("CoinsIcon", sideHints, 0.5f, 3.4f, Art("coins_icon", 0.5f, 0.5f)).transform;
        g.coinsNum = Text("CoinsNum", g.coinsIcon, 0.5f, 0, "0/1");
        // InsertCoin, PressToStart and the two ejection notices share the spot (0, -3). The
        // ejection notices start hidden and have no sprite. Both hint arrays are ordered tickets,
        // then capsules.
        g.insertCoin = Flash("InsertCoin", Art("insert_coin", 4, 1));
        g.pressToStart = Flash("PressToStart", Art("press_to_start", 4, 1));
        g.ejecting = Spr("Ejecting", null, 0, -3, null, false);
        g.ejectionError = Spr("EjectionError", null, 0, -3, null, false);
        g.EjectingHints = new[] { Art("ejecting_tickets", 4, 1), Art("ejecting_capsules", 4, 1) };
        g.EjectionErrorHints = new[] { Art("ejection_error_tickets", 4, 1), Art("ejection_error_capsules", 4, 1) };
        g.scoreHint = Spr("ScoreHint", null, 5, 4, Art("score_hint")).transform;
        g.scoreNum = Text("ScoreNum", g.scoreHint, 1, 0, "0");
        g.trialModeHint = Text("TrialModeHint", null, 0, 4.5f, "TRIAL MODE");
        g.bonusHints = new[] { Art("bonus_100"), Art("bonus_500"), Art("bonus_3000") };

        // The black 20 by 12 sprite covers the whole view, which at size 5 and aspect 16/9 is
        // about 17.8 by 10. Color.black has alpha 1, so the fader starts fully opaque.
        var fader = Spr("Fader", null, 0, 0, Art("fader", 20, 12));
        fader.color = Color.black;
        g.fader = fader.gameObject.AddComponent<Fader>();

        // The menu comes before its screens and dialogs, so that one closed by a key does not let
        // the menu take the same key in that frame.
        g.setupUi = Ui<SetupUI>("SetupUI", skin);
        g.setupUi.auditUi = Ui<AuditUI>("AuditUI", skin);
        // SetupUI and AuditUI hold the same ConfirmDialog instance.
        g.setupUi.confirmDlg = g.setupUi.auditUi.confirmDlg = Ui<ConfirmDialog>("ConfirmDialog", skin);
        g.setupUi.passwordDlg = Ui<PasswordDialog>("PasswordDialog", skin);
        g.setupTip = Ui<SetupTip>("SetupTip", skin);
        g.banner = Ui<IoBoardTip>("IoBoardTip", skin);

        // flowSpeedFast is twice flowSpeedNormal. birdTop and birdBottom of 5 and -5 match the
        // view's edges at orthographic size 5.
        g.flowSpeedNormal = 3;
        g.flowSpeedFast = 6;
        g.enemyInterval = 5;
        g.itemInterval = 6;
        g.itemDuration = 8;
        g.birdSpeed = 3;
        g.birdArch = 0.5f;
        g.birdTop = 5;
        g.birdBottom = -5;
        g.maxRevivals = 3;
        g.sceneDuration = 20;
        g.fadeDuration = 1;
        g.switchDuration = 2;
        g.bgmVolumeNormal = 1;
        g.bgmVolumeLow = 0.3f;
        g.faderTime = 0.5f;

        // There are two background tracks of 60 seconds, two songs of 3 and 4 seconds and seven
        // notes of 0.3 seconds.
        g.coinSound = Clip("coin");
        g.bgms = new[] { Clip("bgm_0", 60), Clip("bgm_1", 60) };
        g.songs = new[] { Clip("song_0", 3), Clip("song_1", 4) };
        g.notes = Enumerable.Range(0, 7).Select(i => Clip("note_" + i, 0.3f)).ToArray();
        g.birdCough = Clip("bird_cough");
        g.birdCheer = Clip("bird_cheer", 1);
        g.birdGotHeart = Clip("bird_got_heart");
        g.birdGotLeaf = Clip("bird_got_leaf");
        g.birdGotLightning = Clip("bird_got_lightning");
        g.birdGotFruit = Clip("bird_got_fruit");
        g.birdHit = Clip("bird_hit");
        g.birdDie = Clip("bird_die", 1.5f);
        g.fruitCut = Clip("fruit_cut", 0.3f);
        g.cloudStruck = Clip("cloud_struck");
        g.sceneSwitch = Clip("scene_switch", 1);
        g.gameOver = Clip("game_over", 2);

        g.keyCoin = KeyCode.C;
        // The three fire keys set only ioKey, so their pcKey keeps its default, KeyCode.None.
        g.keyFire1 = new InputKey { ioKey = 0 };
        g.keyFire2 = new InputKey { ioKey = 1 };
        g.keyFire3 = new InputKey { ioKey = 2 };
        // keySetup shares ioKey 0 with keyFire1, so only the player argument tells them apart.
        // With the default player 0 it reads the same board key as keyFire1; InputKey places
        // operator keys on player -1.
        g.keySetup = new InputKey { pcKey = KeyCode.F2, ioKey = 0 };
        g.keyUp = new InputKey { pcKey = KeyCode.UpArrow, ioKey = 3 };
        g.keyDown = new InputKey { pcKey = KeyCode.DownArrow, ioKey = 4 };
        g.keyLeft = new InputKey { pcKey = KeyCode.LeftArrow, ioKey = 5 };
        g.keyRight = new InputKey { pcKey = KeyCode.RightArrow, ioKey = 6 };
        // Reads Resources/strings.json beside the executable while the scene is built, and a
        // missing file throws here. The text must hold msg.ioBoard for IoBoardTip, because an
        // absent key gives null and .str on it then throws.
        g.stringResources = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "strings.json")));
        g.serialPort = "";
    }

    static Scroll Strip(string name, float y, Sprite sprite, float speedFactor)
    {
        // Each strip is centred on x 0 and repeats once.
        var scroll = Spr(name, null, 0, y, sprite).gameObject.AddComponent<Scroll>();
        scroll.speedFactor = speedFactor;
        scroll.repeats = 1;
        return scroll;
    }

    static Transform Flash(string name, Sprite sprite)
    {
        // Flashing prompts sit at (0, -3) with ActionFlash cycle 1.
        var r = Spr(name, null, 0, -3, sprite);
        r.gameObject.AddComponent<ActionFlash>().cycle = 1;
        return r.transform;
    }

    static Bird BuildBird(Global g, Transform prefabs, int birdLayer, int lightningLayer)
    {
        // The bird starts at (-2, 0) on the Bird layer with a kinematic body, so the stub physics
        // does not move it.
        var go = Obj("Bird", null, -2, 0);
        go.layer = birdLayer;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        var bird = go.AddComponent<Bird>();
        bird.bodyUp = Art("bird_body_up");
        bird.bodyDown = Art("bird_body_down");
        bird.bodyUpCry = Art("bird_body_up_cry");
        bird.bodyDownCry = Art("bird_body_down_cry");
        bird.wingUp = Art("bird_wing_up");
        bird.wingDown = Art("bird_wing_down");
        // Each outfit slot gets two numbered variants, such as cloth_0 and cloth_1, while the slot
        // renderers start empty.
        bird.clothes = Arts("cloth", 2);
        bird.hats = Arts("hat", 2);
        bird.tails = Arts("tail", 2);
        bird.glasses = Arts("glasses", 2);
        // The order follows BirdTip: Perfect 0 is tip_perfect and Fair 1 is tip_fair.
        bird.bonusTips = new[] { Art("tip_perfect"), Art("tip_fair"), Art("tip_good"), Art("tip_song") };
        bird.body = Spr("Body", go.transform, 0, 0, bird.bodyUp);
        bird.wing = Spr("Wing", go.transform, 0, 0, bird.wingUp);
        bird.cloth = Spr("Cloth", go.transform, 0, 0, null);
        bird.hat = Spr("Hat", go.transform, 0, 0, null);
        bird.tail = Spr("Tail", go.transform, 0, 0, null);
        bird.glass = Spr("Glass", go.transform, 0, 0, null);
        bird.bonusTip = Spr("BonusTip", go.transform, 0.8f, 0.8f, null, false);
        // The heart sprite goes under the inactive prefab holder, not under the bird.
        bird.heart = Spr("Heart", prefabs, 0, 0, Art("heart", 0.4f, 0.4f));
        // The stealth, flower and lightning effects start hidden as children of the bird.
        var stealth = Spr("Stealth", go.transform, 0, 0, Art("stealth_aura", 2, 2), false);
        stealth.gameObject.AddComponent<ActionRotate>().speed = 90;
        bird.stealthEffect = stealth.transform;
        bird.flowerEffect = Spr("Flower", go.transform, 0, 0, Art("flower_aura", 2, 2), false).transform;
        Spr("Sparkle", bird.flowerEffect, 0, 0.5f, Art("sparkle", 0.3f, 0.3f)).gameObject.AddComponent<Particle>();
        var lightning = Spr("Lightning", go.transform, 0, 0, Art("lightning", 3, 3), false).gameObject;
        lightning.layer = lightningLayer;
        // The radius of 1.5 is half the 3 by 3 lightning art. Its Lightning layer can touch Enemy
        // but ignores Bird, StealthBird and Item.
        lightning.AddComponent<CircleCollider2D>().radius = 1.5f;
        lightning.AddComponent<Lightning>();
        bird.lightningEffect = lightning.transform;

        // Feathers is built at the root, not under the bird. Its four pieces start hidden on the
        // first of three frames, feather_0.
        var feathers = Obj("Feathers").AddComponent<Feathers>();
        feathers.frames = Arts("feather", 3);
        feathers.pieces = Enumerable.Range(0, 4).Select(i => Spr("Feather" + i, feathers.transform, 0, 0, feathers.frames[0], false)).ToArray();
        feathers.amplitude = 0.7f;
        bird.feathers = feathers;
        return bird;
    }
}
