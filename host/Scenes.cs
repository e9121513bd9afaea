// The game's scenes, built in code as Unity's scene loading would build them from the scene files.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds each named scene by hand. A Builder makes the camera, the World with its tuning and the
/// game data, and the park with its prefabs. It then adds either the main menu pages and modals or
/// the in-game HUD, pause, game over, shop and tutorial screens. Each part sets the fields that
/// need real values and wires buttons and controls to their handler methods. Builder.Finish runs
/// last and fills the remaining empty references, except the World fields named in Leave.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Read once, when the class is first used, and shared by every later load. References that
    /// Fill adds to it in one load stay for the next, unless they have been destroyed.
    /// </summary>
    public static GameData Data = GameData.Load();

    public static bool Load(string name)
    {
        // The finally block calls EndLoad on every path, including an unknown name that returns
        // false and a build that throws.
        Engine.BeginLoad();
        try {
            switch (name) {
                case "MainMenu":
                    MainMenu();
                    return true;
                case "Game":
                    Game(WorldType.Regular);
                    return true;
                case "Tutorial":
                    Game(WorldType.Tutorial);
                    return true;
                default:
                    return false;
            }
        }
        finally {
            Engine.EndLoad();
        }
    }

    // A button whose object is named after the method it calls.
    static ButtonUI Button(Builder b, Transform parent, UnityAction action, string label = null)
    {
        // The new object is named after the handler method, and Wire sets the same name again.
        var button = b.Make<ButtonUI>(action.Method.Name, parent);
        Wire(button, action, label);
        return button;
    }

    static void Wire(Component button, UnityAction action, string label = null, string name = null)
    {
        // An explicit name replaces the method name, for handlers whose method name is not a
        // useful object name, such as lambdas.
        button.gameObject.name = name ?? action.Method.Name;
        // Reuses the Button that ButtonUI and CardUI get as companions, and adds one only when the
        // object has none.
        var target = button.GetComponent<Button>() ?? button.gameObject.AddComponent<Button>();
        target.onClick.AddListener(action);
        if (label != null) {
            Text(button.transform, "Label", label);
        }
    }

    static TextMeshProUGUI Text(Transform parent, string name, string text)
    {
        // Made outside the Builder, so Finish never fills the label's fields.
        var label = Builder.Node(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static T[] Many<T>(Builder b, Transform parent, string name, int count) where T : Component
    {
        // Objects are named name0 to name(count-1); with name Life and count 5 that gives Life0 to
        // Life4.
        var items = new T[count];
        for (int i = 0; i < count; i++) {
            items[i] = b.Make<T>(name + i, parent);
        }
        return items;
    }

    static TabUI Tabs(Builder b, Transform parent, params UnityAction[] actions)
    {
        var tabs = b.Make<TabUI>("Tabs", parent);
        tabs.tabs = new ButtonUI[actions.Length];
        for (int i = 0; i < actions.Length; i++) {
            // Tab buttons are children of the TabUI and keep the order of the actions passed in.
            tabs.tabs[i] = Button(b, tabs.transform, actions[i]);
        }
        return tabs;
    }

    // The World with the components every scene has.
    static World World(Builder b, WorldType type)
    {
        // The event system is made outside the Builder and is never filled. The camera goes
        // through Make, so it gets a Camera and an AudioSource as companions.
        var eventSystem = Builder.Node("EventSystem").AddComponent<EventSystem>();
        var camera = b.Make<CameraScaler>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        // Added to a plain node rather than made through Make, so that the World can be shared
        // before any other component is built.
        var world = (World)b.Add(Builder.Node("World"), typeof(World));
        // Once shared, any empty World field filled later points at this world instead of a new
        // child.
        b.Share(world);
        world.type = type;
        // Park reads size to place the slingshot, so size must be set before Park runs.
        world.size = 10;
        world.maxLives = 5;
        world.startingLives = 3;
        world.timeStopAcceleration = 1.0f;
        world.modes = Data.modes;
        world.upgrades = Data.upgrades;
        world.upgradeProbabilities = Data.upgradeProbabilities;
        world.starterProbabilities = Data.starterProbabilities;
        world.upgradeRerolls = Data.upgradeRerolls;
        world.upgradeBonus = Data.upgradeBonus;
        world.upgradeTimeout = Data.upgradeTimeout;
        world.themes = Data.themes;
        world.fadeTime = 0.5f;
        world.fadeAlpha = 1.0f;
        // Fills the static data now rather than at Finish. With no component to parent to, the new
        // objects and blank assets sit at the root.
        b.Fill(Data);
        return world;
    }

    static void MainMenu()
    {
        var b = new Builder();
        // The menu also builds a world, of type Menu, and later the whole park behind the menu.
        var world = World(b, WorldType.Menu);
        var canvas = Builder.Node("Canvas");
        canvas.AddComponent<Canvas>();
        var menu = (MainMenuUI)b.Add(Builder.Node("MainMenuUI", canvas.transform), typeof(MainMenuUI));
        // Shared so that empty MainMenuUI fields on the pages and other components point back at
        // this menu.
        b.Share(menu);
        world.mainMenuUI = menu;

        var config = b.Make<AchievementConfig>("Achievements", menu.transform);
        config.achievements = Data.achievements;
        menu.achievements = config;
        menu.shareDescriptions = Data.shareDescriptions;
        menu.bottomButtonAspect = 1.5f;

        // Main buttons, and the social and about buttons at the top.
        menu.buttons = Builder.Node("Buttons", menu.transform);
        menu.playButton = Button(b, menu.buttons.transform, menu.ButtonPlay, "Play");
        Button(b, menu.buttons.transform, menu.ButtonProgress, "Progress");
        Button(b, menu.buttons.transform, menu.ButtonSettings, "Settings");
        Button(b, menu.buttons.transform, menu.ButtonNutopedia, "Nutopedia");
        menu.topButtons = Builder.Node("TopButtons", menu.transform);
        menu.instagramButton = Button(b, menu.topButtons.transform, menu.ButtonInstagram);
        menu.blueskyButton = Button(b, menu.topButtons.transform, menu.ButtonBluesky);
        menu.webButton = Button(b, menu.topButtons.transform, menu.ButtonWeb);
        menu.aboutButton = Button(b, menu.topButtons.transform, menu.ButtonCredits);
        menu.quitButton = Button(b, menu.topButtons.transform, menu.ButtonQuitConfirmation);

        // Pages, shown one at a time over the page background.
        menu.pages = b.Make<Image>("Pages", menu.transform);
        var pages = menu.pages.transform;
        Button(b, pages, menu.ButtonBack, "Back");
        // The Back button comes before the pages, so it sits under the page container beside them.
        var progress = Progress(b, pages, world);
        var settings = Settings(b, pages, world, menu);
        var nutopedia = Nutopedia(b, pages, world);
        var credits = Credits(b, pages);
        var play = Play(b, pages, world, menu);
        // Each entry pairs a page name with its page component. Only Progress and Settings are
        // marked orientable.
        menu.pageEntries = new MainMenuUIPage[] {
            new MainMenuUIPage { name = "Progress", pageUI = progress, orientable = true },
            new MainMenuUIPage { name = "Settings", pageUI = settings, orientable = true },
            new MainMenuUIPage { name = "Nutopedia", pageUI = nutopedia },
            new MainMenuUIPage { name = "Credits", pageUI = credits },
            new MainMenuUIPage { name = "Play", pageUI = play },
        };
        // The pages, their container and the fade image all start hidden.
        foreach (var page in menu.pageEntries) {
            page.pageUI.gameObject.SetActive(false);
        }
        menu.pages.gameObject.SetActive(false);
        menu.fadeImage = b.Make<Image>("Fade", menu.transform);
        menu.fadeImage.gameObject.SetActive(false);
        // The play page fades with the menu's own fade image rather than a second one.
        play.fadeImage = menu.fadeImage;

        // Modals, in MainMenuUIModal order.
        var modals = new GameObject[5];
        var selections = new GameObject[5];
        // The chained assignment stores the node in the array and also keeps a local for building
        // its contents.
        var name = modals[0] = Builder.Node("NameModal", menu.transform);
        Text(name.transform, "Title", "Choose a name for the high score tables");
        menu.nameField = b.Make<TMP_InputField>("nameField", name.transform);
        menu.nameShareToggle = b.Make<Toggle>("nameShareToggle", name.transform);
        Text(menu.nameShareToggle.transform, "Label", "Share my scores on the global leaderboard");
        selections[0] = Button(b, name.transform, menu.ButtonName, "Okay").gameObject;
        var share = modals[1] = Builder.Node("ShareModal", menu.transform);
        menu.shareField = Text(share.transform, "shareField", "");
        selections[1] = Button(b, share.transform, menu.ButtonShareYes, "Yes").gameObject;
        Button(b, share.transform, menu.ButtonShareNo, "No");
        var reset = modals[2] = Builder.Node("ResetModal", menu.transform);
        Text(reset.transform, "Title", "Remove your scores from the global leaderboard?");
        selections[2] = Button(b, reset.transform, menu.ButtonReset, "Remove").gameObject;
        Button(b, reset.transform, menu.ButtonNoReset, "Keep");
        var info = modals[3] = Builder.Node("InfoModal", menu.transform);
        Text(info.transform, "Title", "Hold to draw the slingshot, release to fire. Stop the critters before they cross the park!");
        selections[3] = Button(b, info.transform, menu.ButtonInfoOkay, "Okay").gameObject;
        var quit = modals[4] = Builder.Node("QuitModal", menu.transform);
        Text(quit.transform, "Title", "Quit the game?");
        selections[4] = Button(b, quit.transform, menu.ButtonQuit, "Quit").gameObject;
        Button(b, quit.transform, menu.ButtonNoReset, "Stay");
        foreach (var modal in modals) {
            modal.SetActive(false);
        }
        menu.modals = modals;
        menu.modalSelections = selections;

        Park(b, world);
        // Leave must come before Finish, because Fill reads the skip list. In this scene gameUI
        // and tutorial stay null, since the menu builds no game screens.
        b.Leave(world, "gameUI", "tutorial");
        b.Finish();
    }

    // The park: its scenery, the critters, the slingshot and its nuts, the obstacles and the powerups.
    static void Park(Builder b, World world)
    {
        world.backdrop = b.Make<Backdrop>("Backdrop");
        world.backdrop.vertexCount = 32;
        world.clouds = b.Make<Clouds>("Clouds");
        world.clouds.zRange = new Vector2(20, 30);
        world.clouds.xBuffer = 2;
        world.grass = Grass(b, "Grass");
        world.flowers = Grass(b, "Flowers");

        var critters = world.critters = b.Make<Critters>("Critters");
        // Critter<T> makes prefabs rather than scene objects. The two numbers are each critter's
        // base speed and points.
        critters.critterPrefabs = new[] {
            Critter<Critter>(b, CritterType.Hamster, 1.4f, 1), Critter<Critter>(b, CritterType.Squirrel, 1.6f, 1),
            Critter<Critter>(b, CritterType.Goose, 1.2f, 2), Critter<Critter>(b, CritterType.Chicken, 1.3f, 2),
            Critter<Critter>(b, CritterType.Dog, 1.0f, 3),
        };
        // A Jumper still gets Critter's collider, rigidbody and animator, through the base-type
        // lookup in Builder.Add.
        var grasshopper = Critter<Jumper>(b, CritterType.Grasshopper, 1.5f, 5);
        grasshopper.jumpSpeed = 8;
        grasshopper.jumpDelay = 1;
        grasshopper.landThreshold = -1;
        grasshopper.gravity = -9.8f;
        critters.bonusPrefabs = new[] { grasshopper, Critter<Flier>(b, CritterType.Hawk, 2.0f, 5), Critter<Critter>(b, CritterType.Mangolin, 2.5f, 5) };
        // Index 1 is the hawk, the only Flier in the bonus list.
        critters.bonusPrefabs[1].bird = true;
        critters.poolSize = 4;
        critters.depth = 0.1f;
        critters.fallHeight = new Vector2(8, 10);
        critters.fallPosition = new Vector2(-6, -2);
        critters.fallPositionGain = new Vector2(0.1f, 0.2f);
        critters.fallPositionMax = new Vector2(0, 4);
        critters.spawnRateBase = new Vector2(4, 6);
        critters.spawnRateGain = new Vector2(-0.05f, -0.05f);
        critters.spawnRateLimit = new Vector2(1, 2);
        critters.fallProbability = new Vector2(0.1f, 0.4f);
        critters.fallProbabilityGain = 0.01f;
        critters.bonusScoreRange = new Vector2Int(10, 30);
        critters.bonusRateBase = new Vector2(15, 25);
        critters.bonusRateGain = new Vector2(-0.5f, -0.5f);
        critters.bonusRateLimit = new Vector2(8, 12);
        critters.bonusFlierHeight = new Vector2(4, 6);
        critters.bonusJumperHeight = new Vector2(0.5f, 0.5f);
        critters.dyingTimeout = 1.5f;
        critters.speedScaleBase = new Vector2(0.8f, 1.2f);
        critters.speedScaleGain = new Vector2(0.01f, 0.01f);

        var obstacles = world.obstacles = b.Make<Obstacles>("Obstacles");
        obstacles.puddleMaxSpeed = 0.5f;
        obstacles.puddleSlow = 0.6f;
        obstacles.sandwichWidth = 4;
        obstacles.knockbackSpeed = 4;
        obstacles.knockbackDecay = 8;
        obstacles.poolSize = 4;
        // The puddle prefab has an explosion size of 0 and two upgrades; the wall has 1.5 and
        // three upgrades.
        obstacles.prefabs = new[] {
            Obstacle(b, ObstacleType.Puddle, 0, new ObstacleUpgrade { type = UpgradeType.BubbleTea, scale = 1.5f }, new ObstacleUpgrade { type = UpgradeType.ParkingTicket, duration = 4 }),
            Obstacle(b, ObstacleType.Wall, 1.5f, new ObstacleUpgrade { type = UpgradeType.SpareBoards, scale = 1.5f }, new ObstacleUpgrade { type = UpgradeType.Spire, duration = 4 }, new ObstacleUpgrade { type = UpgradeType.Thorns }),
        };

        var slingshot = world.slingshot = b.Make<Slingshot>("Slingshot");
        // With size 10, -world.size + 1.5 gives x = -8.5. World sets size before Park runs, so
        // this value is final.
        slingshot.transform.position = new Vector3(-world.size + 1.5f, 0, 0);
        slingshot.nutBone = Builder.Node("nutBone", slingshot.transform);
        slingshot.nutBone.transform.localPosition = new Vector3(0, 1.5f, 0);
        slingshot.velocityRange = new Vector2(4, 14);
        slingshot.velocityGain = 6;
        slingshot.poolSize = 4;
        slingshot.fireSpeed = 40;
        slingshot.fireTimeout = 0.3f;
        slingshot.drawAngleScale = 2;
        slingshot.promptFade = 1;
        slingshot.obstacles = obstacles;
        // Acorn and Pistachio create no obstacle, Coconut creates a puddle and Walnut a wall. Only
        // Pistachio has a non-zero explosion size.
        slingshot.prefabs = new[] {
            Nut(b, NutType.Acorn, ObstacleType.Invalid, 0), Nut(b, NutType.Coconut, ObstacleType.Puddle, 0),
            Nut(b, NutType.Walnut, ObstacleType.Wall, 0), Nut(b, NutType.Pistachio, ObstacleType.Invalid, 2.5f),
        };
        slingshot.guide = b.Make<Guide>("Guide", slingshot.transform);
        slingshot.guide.resolution = 16;
        slingshot.guide.gravity = -9.8f;
        // One child node per slingshot upgrade, named after the enum value.
        slingshot.upgrades = new[] { UpgradeType.ExcerciseBall, UpgradeType.ExcerciseMat, UpgradeType.RubberBand, UpgradeType.RubberGlove }
            .Select(type => new SlingshotUpgrade { type = type, obj = Builder.Node(type.ToString(), slingshot.transform) }).ToArray();

        var powerups = world.powerups = b.Make<Powerups>("Powerups");
        powerups.poolSize = 3;
        // Powerup prefabs get a sphere collider, rigidbody, mesh filter and renderer as companions
        // through Builder.Add.
        powerups.prefabs = new[] { Powerup(b, PowerupType.Life), Powerup(b, PowerupType.Death), Powerup(b, PowerupType.Clock), Powerup(b, PowerupType.Coin) };
    }

    static Grass Grass(Builder b, string name)
    {
        var grass = b.Make<Grass>(name);
        grass.width = 20;
        // The chained assignment makes qualityScale and qualityScaleMobile the same array, and
        // likewise the two cluster fields. Changing an element through one field therefore changes
        // the other. Each array has three entries, as many as the quality options in Settings.
        grass.qualityScale = grass.qualityScaleMobile = new[] { 0.5f, 0.75f, 1.0f };
        grass.clusterSizeScale = grass.clusterRadiusScale = new[] { 1.0f, 1.0f, 1.0f };
        return grass;
    }

    // A prefab: an object that is not in the scene until the game instantiates it.
    static T Prefab<T>(Builder b, string name, Action<T> setup) where T : Component
    {
        // Engine.CreateAsset makes the object outside the scene. Add still records the component,
        // so Finish fills the prefab's empty fields with children of the prefab itself.
        var component = (T)b.Add(Engine.CreateAsset(name, typeof(RectTransform)), typeof(T));
        setup(component);
        return component;
    }

    static T Critter<T>(Builder b, CritterType type, float speed, int points) where T : Critter => Prefab<T>(b, type.ToString(), critter => {
        critter.type = type;
        critter.baseSpeed = speed;
        critter.points = points;
        critter.pointsFalling = 1;
        critter.fallSpeed = 1.5f;
        critter.parachuteSpeed = 1;
        critter.parachuteRotationSpeed = 10;
        critter.parachuteHeight = new Vector2(0, 1.5f);
        critter.parachuteAngle = new Vector2(-15, 15);
        critter.targetHeight = 0.5f;
        critter.scoreSize = new Vector2(24, 48);
        critter.scoreSpeed = 40;
        critter.scoreFade = 1;
        critter.boots = new MeshFilter[0];
        // The single body part is a child node of the prefab.
        critter.bodyParts = new[] { Builder.Node("Body", critter.transform) };
    });

    static Nut Nut(Builder b, NutType type, ObstacleType obstacle, float explosion) => Prefab<Nut>(b, type.ToString(), nut => {
        nut.type = type;
        nut.nutRadius = 0.25f;
        nut.nutObstacle = obstacle;
        nut.nutExplosion = explosion;
        nut.baseline = 0.25f;
        nut.gravity = -9.8f;
        nut.loss = 0.5f;
        nut.timeScale = 1;
        nut.expireTime = 1.5f;
        nut.expireFadetime = 1;
        nut.expireVelocity = new Vector2(-1, 1);
        nut.angularVelocity = new Vector2(90, 360);
        nut.maxBounces = 3;
        // Fragments go through Make, so each is a recorded child of the nut prefab and is filled
        // by Finish.
        nut.nutFragments = Many<MeshRenderer>(b, nut.transform, "Fragment", 2);
    });

    static Obstacle Obstacle(Builder b, ObstacleType type, float explosion, params ObstacleUpgrade[] upgrades) => Prefab<Obstacle>(b, type.ToString(), obstacle => {
        obstacle.type = type;
        obstacle.thickness = new Vector2Int(-1, 1);
        obstacle.duration = 8;
        // Vectors are values, so the X and Y fields each hold their own copy despite the chained
        // assignment.
        obstacle.enterScaleX = obstacle.enterScaleY = new Vector2(0.2f, 1);
        obstacle.exitScaleX = obstacle.exitScaleY = new Vector2(0.2f, 1);
        obstacle.enterTime = obstacle.exitTime = new Vector2(0.5f, 0.5f);
        obstacle.explosionSize = explosion;
        obstacle.upgrades = upgrades;
    });

    static Powerup Powerup(Builder b, PowerupType type) => Prefab<Powerup>(b, type.ToString(), powerup => {
        powerup.type = type;
        powerup.minHeight = -1;
        powerup.fallSpeed = 1;
        powerup.activeFallSpeed = 3;
        powerup.timeout = 2;
        powerup.parachutePosition = new Vector3(0, 1, 0);
        powerup.parachuteRotationSpeed = 10;
        powerup.parachuteAngle = new Vector2(-15, 15);
    });

    static void Game(WorldType type)
    {
        var b = new Builder();
        var world = World(b, type);
        // The park is built before the UI. Music exists only in game scenes.
        Park(b, world);
        world.music = b.Make<Music>("Music");
        var canvas = Builder.Node("Canvas");
        canvas.AddComponent<Canvas>();
        // GameUI is not shared, so an empty GameUI field on another component gets a new child at
        // Finish.
        var ui = world.gameUI = (GameUI)b.Add(Builder.Node("GameUI", canvas.transform), typeof(GameUI));
        ui.fadeImage = b.Make<Image>("Fade", ui.transform);
        ui.fadeImage.gameObject.SetActive(false);

        // The HUD.
        ui.hud = Builder.Node("HUD", ui.transform);
        var lives = Builder.Node("LivesUI", ui.hud.transform);
        ui.livesText = Text(lives.transform, "Lives", "");
        // One image per possible life, following maxLives as set in World: five here.
        ui.lifeImages = Many<Image>(b, lives.transform, "Life", world.maxLives);
        ui.scoreText = Text(ui.hud.transform, "Score", "");
        ui.moneyText = Text(ui.hud.transform, "Coins", "");
        ui.modeText = Text(ui.hud.transform, "Mode", "");
        ui.shopTimer = b.Make<Image>("RoundTimer", ui.hud.transform);
        ui.clockImage = b.Make<Image>("Clock", ui.hud.transform);
        ui.roundText = Text(ui.hud.transform, "Round", "");
        var nuts = Builder.Node("NutsUI", ui.hud.transform);
        ui.currentNutText = Text(nuts.transform, "Nut", "");
        ui.nextNutText = Text(nuts.transform, "NextNut", "");
        ui.currentNutImage = b.Make<Image>("NutImage", nuts.transform);
        ui.nextNutImage = b.Make<Image>("NextNutImage", nuts.transform);
        ui.soundButton = Button(b, ui.hud.transform, ui.ButtonSound);
        ui.musicButton = Button(b, ui.hud.transform, ui.ButtonMusic);
        ui.soundText = Text(ui.soundButton.transform, "Label", "");
        ui.musicText = Text(ui.musicButton.transform, "Label", "");
        ui.achievementTime = 3;
        var card = Builder.Node("Achievement", ui.transform);
        // global:: selects the Card type, because inside this class Card names the card-building
        // method.
        ui.achievementCard = new global::Card { gameObject = card, title = Text(card.transform, "Title", ""), description = Text(card.transform, "Description", ""), cover = b.Make<Image>("Image", card.transform) };

        // The pause and game over screens.
        ui.pauseUI = Builder.Node("Pause", ui.transform);
        Text(ui.pauseUI.transform, "Title", "Paused");
        ui.disconnectText = Text(ui.pauseUI.transform, "Disconnect", "");
        ui.resumeButton = Button(b, ui.pauseUI.transform, ui.ButtonResume, "Resume");
        ui.restartButton = Button(b, ui.pauseUI.transform, ui.ButtonRestart, "Restart");
        ui.menuButton = Button(b, ui.pauseUI.transform, ui.ButtonMainMenu, "Main Menu");
        ui.upgradesButton = Button(b, ui.pauseUI.transform, ui.ButtonUpgrades, "Upgrades");
        ui.overUI = Builder.Node("GameOver", ui.transform);
        Text(ui.overUI.transform, "Title", "Game Over");
        ui.overScoreText = Text(ui.overUI.transform, "OverScore", "");
        ui.overNutsText = Text(ui.overUI.transform, "OverNuts", "");
        ui.overTimeText = Text(ui.overUI.transform, "OverTime", "");
        ui.overRankText = Text(ui.overUI.transform, "OverRank", "");
        ui.overRestartButton = Button(b, ui.overUI.transform, ui.ButtonRestart, "Restart");
        ui.overMenuButton = Button(b, ui.overUI.transform, ui.ButtonMainMenu, "Main Menu");
        ui.overScoreUI = Scores(b, ui.overUI.transform);

        // Scavenger: the shop, the round over screen and the upgrades view.
        var shop = ui.shop = b.Make<ShopUI>("Shop", ui.transform);
        shop.cards = new CardUI[3];
        shop.empties = Many<Image>(b, shop.transform, "Empty", 3);
        for (int i = 0; i < shop.cards.Length; i++) {
            // Copies i into a fresh variable on each pass, so each listener keeps its own slot.
            // Capturing i itself would give all three listeners the value 3 once the loop ends.
            var index = i;
            shop.cards[i] = Card(b, shop.transform, "Card" + i);
            // Wire renames the card ButtonPurchase0 to ButtonPurchase2, because the lambda's
            // method name would be a poor object name.
            Wire(shop.cards[i], () => shop.ButtonPurchase(index), null, "ButtonPurchase" + i);
        }
        shop.windowAnimation = 0.05f;
        shop.statsFrame = b.Make<RectTransform>("Stats", shop.transform);
        shop.money = Text(shop.statsFrame, "ShopCoins", "");
        shop.lives = Text(shop.statsFrame, "ShopLives", "");
        shop.rerollButton = Button(b, shop.statsFrame, shop.ButtonReroll);
        shop.rerollText = Text(shop.rerollButton.transform, "Reroll", "");
        Button(b, shop.statsFrame, shop.ButtonClose, "Close");
        var roundOver = ui.roundOver = b.Make<RoundOverUI>("RoundOver", ui.transform);
        // Three animated rows. The value list is set empty, so Fill has nothing to create for it.
        roundOver.animateRows = Many<RectTransform>(b, roundOver.transform, "Row", 3);
        roundOver.animateValues = new RectTransform[0];
        ui.continueButton = Button(b, roundOver.transform, ui.ButtonContinue, "Continue");
        var upgrade = ui.upgrade = b.Make<UpgradeUI>("Upgrades", ui.transform);
        upgrade.cards = new[] { Card(b, upgrade.transform, "Card0"), Card(b, upgrade.transform, "Card1"), Card(b, upgrade.transform, "Card2") };
        upgrade.navigation = new[] { Button(b, upgrade.transform, upgrade.PageLeft, "<"), Button(b, upgrade.transform, upgrade.PageRight, ">") };
        // One icon and one count per upgrade category, with the count taken from the enum's Count
        // member.
        upgrade.categoryIcons = Many<Image>(b, upgrade.transform, "Category", (int)UpgradeCategory.Count);
        upgrade.categoryCounts = Many<TextMeshProUGUI>(b, upgrade.transform, "Count", (int)UpgradeCategory.Count);
        ui.upgradesBackButton = Button(b, upgrade.transform, ui.ButtonUpgradesBack, "Back");

        // Only the tutorial scene gets the tutorial component, under the game UI.
        if (type == WorldType.Tutorial) {
            var tutorial = world.tutorial = b.Make<Tutorial>("Tutorial", ui.transform);
            tutorial.hintText = Text(tutorial.transform, "Hint", "");
            tutorial.fadeImage = ui.fadeImage;
            // The lives, score and nuts HUD objects are the ones handed to the tutorial.
            tutorial.components = new[] { lives, ui.scoreText.gameObject, nuts };
            tutorial.skipModal = Builder.Node("SkipModal", tutorial.transform);
            Text(tutorial.skipModal.transform, "Title", "Skip the tutorial?");
            Button(b, tutorial.skipModal.transform, tutorial.ButtonAccept, "Skip");
            Button(b, tutorial.skipModal.transform, tutorial.ButtonDecline, "Keep playing");
            tutorial.hints = Data.hints;
            // Done + 1 slots, so that Done itself is a valid index.
            tutorial.arrows = new ArrowState[(int)TutorialState.Done + 1];
            tutorial.hintTime = 4;
            tutorial.critterType = CritterType.Squirrel;
            tutorial.standingX = 0;
            tutorial.walkingSpeed = 1;
            tutorial.runningSpeed = 2;
            tutorial.powerupPosition = new Vector3(0, 6, 0);
        }
        // tutorial is listed as well. In the regular game it stays null, and in the tutorial it is
        // already set, so Fill leaves it either way.
        b.Leave(world, "mainMenuUI", "tutorial");
        b.Finish();
    }

    static ProgressUI Progress(Builder b, Transform parent, World world)
    {
        var page = (ProgressUI)b.Add(Builder.Node("Progress", parent), typeof(ProgressUI));
        page.tabs = Tabs(b, page.transform, page.ButtonAchievements, page.ButtonStats, page.ButtonLeaderboard);
        page.scores = Scores(b, page.transform);
        page.achievements = b.Make<AchievementUI>("Achievements", page.transform);
        // The cast holds because prefab objects are created with a RectTransform. The scene keeps
        // only the prefab's GameObject.
        page.achievements.rowPrefab = Prefab<AchievementRowUI>(b, "Achievement", row => row.rectTransform = (RectTransform)row.transform).gameObject;
        page.stats = b.Make<StatsUI>("Stats", page.transform);
        page.stats.statsText = Many<TextMeshProUGUI>(b, page.stats.transform, "Stats", 2);
        page.mode = b.Make<TMP_Dropdown>("mode", page.transform);
        // The listener ignores the selected index and calls MenuMode.
        page.mode.onValueChanged.AddListener(value => page.MenuMode());
        return page;
    }

    static ScoreUI Scores(Builder b, Transform parent)
    {
        var scores = b.Make<ScoreUI>("Scores", parent);
        // One row per leaderboard page entry, as sized by Scoreboard.PageSize.
        scores.rowCount = Scoreboard.PageSize;
        scores.scrollFrame = new[] { Builder.Node("Scroll", scores.transform), Builder.Node("ScrollVertical", scores.transform) };
        // Both scroll frames get their own up and down buttons, and each pair calls the same two
        // handlers.
        scores.scrollUp = new[] { Button(b, scores.scrollFrame[0].transform, scores.ButtonScrollGlobalUp), Button(b, scores.scrollFrame[1].transform, scores.ButtonScrollGlobalUp) };
        scores.scrollDown = new[] { Button(b, scores.scrollFrame[0].transform, scores.ButtonScrollGlobalDown), Button(b, scores.scrollFrame[1].transform, scores.ButtonScrollGlobalDown) };
        scores.rowPrefab = Prefab<ScoreRowUI>(b, "Row", row => row.rectTransform = (RectTransform)row.transform).gameObject;
        scores.loadingSpinner = Builder.Node("loadingSpinner", scores.transform);
        // The spinner and the failure text start hidden.
        scores.loadingSpinner.SetActive(false);
        scores.loadingFailed = Text(scores.transform, "loadingFailed", "The leaderboard couldn't be loaded").gameObject;
        scores.loadingFailed.SetActive(false);
        return scores;
    }

    static SettingsUI Settings(Builder b, Transform parent, World world, MainMenuUI menu)
    {
        var page = (SettingsUI)b.Add(Builder.Node("Settings", parent), typeof(SettingsUI));
        page.theme = b.Make<TMP_Dropdown>("theme", page.transform);
        page.quality = b.Make<TMP_Dropdown>("quality", page.transform);
        page.sound = b.Make<TMP_Dropdown>("sound", page.transform);
        page.weather = b.Make<Toggle>("weather", page.transform);
        page.fullscreen = b.Make<Toggle>("fullscreen", page.transform);
        page.soundMusic = b.Make<Toggle>("soundMusic", page.transform);
        page.shareScores = b.Make<Toggle>("shareScores", page.transform);
        page.nameEdit = b.Make<TMP_InputField>("nameEdit", page.transform);
        page.quality.options = Options("Low", "Medium", "High");
        page.sound.options = Options("None", "Minimal", "Full");
        // Each listener discards the new value and calls the page's handler with no arguments.
        page.theme.onValueChanged.AddListener(value => page.MenuTheme());
        page.quality.onValueChanged.AddListener(value => page.MenuQuality());
        page.sound.onValueChanged.AddListener(value => page.MenuSound());
        page.weather.onValueChanged.AddListener(value => page.ToggleWeather());
        page.fullscreen.onValueChanged.AddListener(value => page.ToggleFullscreen());
        page.soundMusic.onValueChanged.AddListener(value => page.ToggleMusic());
        page.shareScores.onValueChanged.AddListener(value => page.ToggleSharing());
        page.nameEdit.onEndEdit.AddListener(value => page.InputName());
        return page;
    }

    /// <summary>
    /// Turns each label into a dropdown option, in the given order.
    /// </summary>
    static List<TMP_Dropdown.OptionData> Options(params string[] labels) => labels.Select(label => new TMP_Dropdown.OptionData(label)).ToList();

    static NutopediaUI Nutopedia(Builder b, Transform parent, World world)
    {
        var page = (NutopediaUI)b.Add(Builder.Node("Nutopedia", parent), typeof(NutopediaUI));
        page.tabs = Tabs(b, page.transform, page.ButtonNuts, page.ButtonCritters, page.ButtonPowerups, page.ButtonUpgrades);
        page.left = Button(b, page.transform, page.ButtonPrev, "<");
        page.right = Button(b, page.transform, page.ButtonNext, ">");
        page.previewFrame = b.Make<RectTransform>("Previews", page.transform);
        // Eight previews and eight selection images, laid out under the same frame.
        page.previews = Many<Image>(b, page.previewFrame, "Preview", 8);
        page.selections = Many<Image>(b, page.previewFrame, "Selection", 8);
        page.entryHeartCost = Many<Image>(b, page.transform, "Heart", 3);
        page.entryCategory = Many<Image>(b, page.transform, "Category", 3);
        page.entryCard = Card(b, page.transform, "Card");
        page.nuts = Data.nuts;
        page.critters = Data.critters;
        page.powerups = Data.powerups;
        return page;
    }

    public static CardUI Card(Builder b, Transform parent, string name)
    {
        // Added to a plain node, so the CardUI gets its Button and Image companions.
        var card = (CardUI)b.Add(Builder.Node(name, parent), typeof(CardUI));
        card.borders = Many<Image>(b, card.transform, "Border", 2);
        card.hearts = Many<Image>(b, card.transform, "Heart", 3);
        card.detailScales = new[] { Vector3.one, Vector3.one, Vector3.one };
        return card;
    }

    static CreditsUI Credits(Builder b, Transform parent)
    {
        var page = (CreditsUI)b.Add(Builder.Node("Credits", parent), typeof(CreditsUI));
        page.tabs = Tabs(b, page.transform, page.ButtonTeam, page.ButtonTesters);
        var team = Builder.Node("Team", page.transform);
        Text(team.transform, "Text", "Example Studio: design, code, art and sound");
        var testers = Builder.Node("Testers", page.transform);
        Text(testers.transform, "Text", "Thanks to everyone who played the test builds");
        // The pages are in the same order as the tabs, team first.
        page.pages = new[] { team, testers };
        return page;
    }

    static PlayUI Play(Builder b, Transform parent, World world, MainMenuUI menu)
    {
        var page = (PlayUI)b.Add(Builder.Node("Play", parent), typeof(PlayUI));
        page.world = world;
        page.mainMenu = menu;
        page.tiles = Many<PlayUITile>(b, page.transform, "Tile", 2);
        // Wire hooks each tile's Button to its handler and renames the tiles ButtonEndless and
        // ButtonScavenger.
        Wire(page.tiles[0], page.ButtonEndless);
        Wire(page.tiles[1], page.ButtonScavenger);
        foreach (var tile in page.tiles) {
            tile.borders = Many<Image>(b, tile.transform, "Border", 2);
            // Two scale values per tile.
            tile.scale = new[] { 1.0f, 1.1f };
        }
        page.resume = Builder.Node("Resume", page.transform);
        // The resume group holds the resume and new game buttons with the mode, score, lives and
        // coin texts.
        page.resumeButton = Button(b, page.resume.transform, page.ButtonResume, "Resume");
        Button(b, page.resume.transform, page.ButtonNewGame, "New Game");
        page.mode = Text(page.resume.transform, "Mode", "");
        page.score = Text(page.resume.transform, "Score", "");
        page.lives = Text(page.resume.transform, "Lives", "");
        page.coins = Text(page.resume.transform, "Coins", "");
        return page;
    }
}
