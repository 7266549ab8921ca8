// The game's scenes and prefabs, built in code the way the engine would load them from scene files
// (none can be written here): the lobby (1) and the arena (2 open, 3 custom, 4 single player).
// Each build replaces Scenes.Lobby or Scenes.Arena, the handles tests use to reach the objects.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EllaVia.Motion;
using Muffin.Data;
using Photon.Pun;
using Project.Scripts.Ingredients;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRTK;
using VRTK.GrabAttachMechanics;

/// <summary>
/// Holds the static handles and prefab tables that every build shares. Install has to run before a
/// scene loads, because only the sceneLoaded handler it adds turns a build index into objects.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each field is the same reference that BuildLobby wires into the lobby's components, so a
    /// test that changes a field here changes what MainMenuControl or RoomListUpdater sees.
    /// </summary>
    public class LobbyScene
    {
        public DataLoader dataLoader;
        public NetworkManager network;
        public MainMenuControl menu;
        public RoomListUpdater rooms;
        public CanvasGroup joinFailed;
        public GameObject[] subMenus;
        public GameObject mainLogo, removeHeadset;
        public Transform leftHand, rightHand;
        public CustomGameSettings customSettings;
        public Toggle blueberry, cherry, banana, chocolate;
        public Slider matchTime;
        public Text countDown, userCount, version;

        /// <summary>
        /// Uses First, so an unknown name throws InvalidOperationException. The valid names are the
        /// seven listed in BuildLobby.
        /// </summary>
        public GameObject SubMenu(string name) => subMenus.First(m => m.name == name);
    }

    /// <summary>
    /// One per colour, made by MakeStation for numbers 0 to 3. Station 0 is the one that gets the
    /// kitchen, the VR rig and, in single player, the targets' scores.
    /// </summary>
    public class Station
    {
        /// <summary>
        /// Index into Colours and StationAt, and the same value is handed to the station's
        /// PlayerAssigner as stationNumber.
        /// </summary>
        public int number;
        public Transform spawn, nozzle;
        public ScoreboardSync board;
        public PlayerAssigner assigner;
        public GameObject startButton, canvas, logo;
        public Text countdownText;
        public Vacuum vacuum;
        public IngredientObtained obtained;
    }

    /// <summary>
    /// Filled by BuildArena for build indexes 2 to 4. Fields for parts that only some arenas get
    /// (launcher, room code, single-player pieces) stay null in the others.
    /// </summary>
    public class ArenaScene
    {
        public int index;
        public DataLoader dataLoader;
        public Station[] stations;
        public GameManager gameManager;
        public StartingGame startingGame;
        public TimeController timer;
        public ObjPooler pooler;
        public CustomGameSettings customSettings;
        public GameObject floor, preGameBall, chuteDoor, roomCode, exitTrigger;
        public OvenCook oven;
        public OvenCount ovenCount;
        public OvenDoorChecker doorChecker;
        public GameObject door;
        public StaticLocation doorHandle;
        public Vector3 doorOpen, doorClosed;
        public Vector3 counterSpot, ovenSpot; // where a batter cup rests on station 0's counter, in the oven
        public MixingBowl bowl;
        public SpatulaAudio spatula;
        public QuitGame rig;
        public PlayerDebug playerDebug;
        public InstantLauncher launcher;
        public SinglePlayerDebugger singlePlayer;
        /// <summary>
        /// Starts as an empty array rather than null, so code that enumerates targets in an open or
        /// custom arena finds none instead of failing.
        /// </summary>
        public SinglePlayerTarget[] targets = new SinglePlayerTarget[0];
        public ScoreboardSyncSaveSinglePlayer singlePlayerBoard;
        public ScoreResultsManager results;

        // The first pooled ingredient whose prefab name is given ("BatterCup", "cherry"...).
        public GameObject Spawned(string prefab) => pooler.spawnedIngredients.FirstOrDefault(o => o.name.StartsWith(prefab));

        /// <summary>
        /// Flattens every muffin queue and parses each stored string as a PhotonView id, so a
        /// non-numeric entry throws FormatException. It is lazy and re-read on each use, which lets
        /// a polling loop see muffins the oven has just handed out.
        /// </summary>
        public IEnumerable<GameObject> Muffins =>
            pooler.muffinDictionary.Values.SelectMany(q => q).Select(id => PhotonView.Find(int.Parse(id)).gameObject);

        // The local player's networked rig (GameManager keeps it in a private field).
        public GameObject LocalPlayer => (GameObject)typeof(GameManager)
            .GetField("localPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gameManager);

        /// <summary>
        /// The Count check matters because All is true on an empty list. Before the pooler has
        /// spawned anything this stays false, not true.
        /// </summary>
        public bool IngredientsShown =>
            pooler.spawnedIngredients.Count > 0 && pooler.spawnedIngredients.All(o => o.activeSelf);
    }

    /// <summary>
    /// Overwritten by each BuildLobby. Anything that kept the old object still points at the
    /// previous scene's components.
    /// </summary>
    public static LobbyScene Lobby;
    /// <summary>
    /// Overwritten by each BuildArena, in the same way as Lobby.
    /// </summary>
    public static ArenaScene Arena;

    // Prefabs (assets outside the scenes), keyed by the pooler's entry names.
    public static GameObject PlayerPrefab;
    /// <summary>
    /// One pair shared by every station scoreboard and by the oven, set in MakePrefabs before any
    /// station is built.
    /// </summary>
    public static PointsToScore PointsAdd, PointsRemove;
    /// <summary>
    /// Keyed by pooler entry name ("BatterCup" plus the entries of IngredientKinds). MakePrefabs
    /// overwrites the values after a reset, so callers should look them up again rather than keep
    /// old references.
    /// </summary>
    public static readonly Dictionary<string, GameObject> IngredientPrefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Keyed by the entry names of MuffinKinds. The mixing bowl and the pooler read from it.
    /// </summary>
    public static readonly Dictionary<string, GameObject> MuffinPrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// Entry is the pooler and dictionary key, prefab is the GameObject name used in the
    /// "Ingredients/" registration path, and type goes to the Ingredient component. The batter cup
    /// is not in this list and is made separately.
    /// </summary>
    static readonly (string entry, string prefab, IngredientType type)[] IngredientKinds =
    {
        ("Blueberry", "blueberry", IngredientType.Blueberry), ("Cherry", "cherry", IngredientType.Cherry),
        ("Banana", "banana", IngredientType.Banana), ("Chocolate", "chocolate", IngredientType.Chocolate)
    };

    /// <summary>
    /// Five kinds. Plain and Burnt both fall to the BasicMuffin branch of MakeMuffin, while the
    /// other three get their own behaviour component.
    /// </summary>
    static readonly (string entry, string prefab, Enums.MuffinTypes type)[] MuffinKinds =
    {
        ("regularMuffin", "Plain Muffin", Enums.MuffinTypes.Plain), ("bananaMuffin", "Banana Muffin", Enums.MuffinTypes.Banana),
        ("cherryMuffin", "Cherry Muffin", Enums.MuffinTypes.Cherry),
        ("blueberryMuffin", "Blueberry Muffin", Enums.MuffinTypes.BlueBerry),
        ("burntMuffin", "Burnt Muffin", Enums.MuffinTypes.Burnt)
    };

    /// <summary>
    /// Indexed by station number, like StationAt, so both must hold at least four entries for
    /// Enumerable.Range(0, 4). For example, station 1 is "Blue Station" at (4, 0, 0).
    /// </summary>
    static readonly string[] Colours = { "Red", "Blue", "Green", "Yellow" };
    /// <summary>
    /// Station 0 at (-4, 0, 0) is the base for every kitchen position in BuildArena.
    /// </summary>
    static readonly Vector3[] StationAt = { new Vector3(-4, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 6), new Vector3(-4, 0, 6) };
    /// <summary>
    /// Roots made since the last Activate. Only roots are listed, since children follow their
    /// parent's activation.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Guards the sceneLoaded subscription. A second handler would build every scene twice.
    /// </summary>
    static bool installed;

    /// <summary>
    /// Safe to call again, since the subscription happens once and MakePrefabs returns early while
    /// PlayerPrefab is alive.
    /// </summary>
    public static void Install()
    {
        if (!installed)
        {
            // Passes only the build index, so scene 0 and any index above 4 produce nothing.
            SceneManager.sceneLoaded += (scene, mode) => Build(scene.buildIndex);
            installed = true;
        }
        MakePrefabs();
    }

    /// <summary>
    /// Index 1 is the lobby, 2 to 4 are arena variants, and any other index is ignored.
    /// </summary>
    public static void Build(int index)
    {
        if (index == 1)
        {
            BuildLobby();
        }
        else if (index >= 2 && index <= 4)
        {
            BuildArena(index);
        }
    }

    /// <summary>
    /// Every root is created inactive, wired, and only switched on by the final Activate. The
    /// components then wake with their fields already set.
    /// </summary>
    public static LobbyScene BuildLobby()
    {
        var l = new LobbyScene();
        // Each scene gets its own DataLoader, and BuildArena makes another one.
        l.dataLoader = Add<DataLoader>(Root("DataLoader"));
        var net = l.network = Add<NetworkManager>(Root("NetworkManager"));
        net.BugRptPath = "http://127.0.0.1:8085/BugReport/post.php";
        net.UpdatePath = "http://127.0.0.1:8085/Updates/action-";
        net.ExitDelay = 2;

        var go = Root("Menu", 0, 1.5f, 2);
        var m = l.menu = Add<MainMenuControl>(go);
        Add<AudioSource>(go);
        // One RoomListUpdater on the menu object, shared by the menu and the lobby handle.
        var rooms = l.rooms = m.roomListUpdater = Add<RoomListUpdater>(go);
        rooms.joinFailedCanvas = l.joinFailed = Add<CanvasGroup>(Child(go, "JoinFailed"));
        // Alpha 0 hides the join-failed panel until the updater fades it in over failedFadeTime.
        l.joinFailed.alpha = 0;
        rooms.failedFadeTime = 0.1f;
        // The left and right hand roots sit at x -0.3 and +0.3, 1.2 up and 0.3 forward, each with
        // a 0.05 trigger sphere.
        m.leftHandColliders = l.leftHand = HandColliders("LeftHand", -0.3f);
        m.rightHandColliders = l.rightHand = HandColliders("RightHand", 0.3f);
        m.sdkManager = Add<VRTK_SDKManager>(Root("[VRTK_SDKManager]"));
        m.RemoveHeadset = l.removeHeadset = Child(go, "RemoveHeadset", active: false);
        // Only "MainMenu" starts active, so the other six, HostGame among them, begin hidden.
        m.subMenus = l.subMenus = new[] { "MainMenu", "CustomMenu", "HostGame", "JoinGame", "AreYouSure", "Settings", "Credits" }
            .Select(n => Child(go, n, active: n == "MainMenu")).ToArray();
        m.MainLogo = l.mainLogo = Child(go, "MainLogo", 0, 0.8f);
        m.handDelayTime = 0.5f;
        m.buttonPressDelay = 0.1f;

        var host = l.SubMenu("HostGame");
        // The custom settings live on the HostGame sub-menu, which starts inactive.
        var cs = m.customSettingsScript = l.customSettings = Add<CustomGameSettings>(host);
        // The Toggle helper sets isOn, so all four ingredients start enabled.
        cs.blueberryToggle = l.blueberry = Toggle(host, "Blueberry");
        cs.cherryToggle = l.cherry = Toggle(host, "Cherry");
        cs.bananaToggle = l.banana = Toggle(host, "Banana");
        cs.chocolateToggle = l.chocolate = Toggle(host, "Chocolate");
        var slider = cs.matchTimeSlider = l.matchTime = Add<Slider>(Child(host, "MatchTime"));
        // Min and max are set before value because a Slider clamps its value to its range. With
        // the default 0 to 1 range, 180 would become 1.
        slider.minValue = 60;
        slider.maxValue = 600;
        slider.value = 180;
        m.TextCountDown = l.countDown = Label(go, "CountDown", 0, -0.5f);
        m.TextUserCount = l.userCount = Label(go, "UserCount", 0, -0.6f);
        m.TextVersion = l.version = Label(go, "Version", 0, -0.7f);
        // Switches on every root made above in one pass.
        Activate();
        return Lobby = l;
    }

    /// <summary>
    /// Calls MakePrefabs again because an engine reset can destroy the prefabs between loads. Index
    /// 4 is single player, 3 is custom and 2 gets the instant launcher.
    /// </summary>
    public static ArenaScene BuildArena(int index)
    {
        MakePrefabs();
        bool single = index == 4, custom = index == 3;
        var a = new ArenaScene { index = index };
        a.dataLoader = Add<DataLoader>(Root("DataLoader"));
        // A 40 by 1 by 40 box centred at y -0.5, so its top is at y 0, and tagged Floor. Unity
        // rejects tags the project doesn't define, so every tag used here must exist.
        a.floor = Box(Root("Floor", 0, -0.5f, 0, "Floor"), 40, 1, 40).gameObject;
        Box(Root("PoolerTable", 0, 0.375f, 3), 2, 0.75f, 2);
        // Stations come first because the ingredient prefabs, timer, game manager and oven all
        // take references from them.
        var st = a.stations = Enumerable.Range(0, 4).Select(MakeStation).ToArray();

        // The ingredients' vacuums are this scene's, so the ingredient prefabs are pointed at them.
        foreach (var kind in IngredientKinds)
        {
            // The prefabs outlive a scene, so each build points their SuckUpIngredients at this
            // scene's four nozzles, vacuums and catchers. Otherwise they would still hold the
            // previous scene's objects.
            var prefab = IngredientPrefabs[kind.entry];
            var s = prefab.GetComponent<SuckUpIngredients>();
            (s.p1Point, s.p1Vacuum, s.p1Ingredient) = (st[0].nozzle, st[0].vacuum, st[0].obtained);
            (s.p2Point, s.p2Vacuum, s.p2Ingredient) = (st[1].nozzle, st[1].vacuum, st[1].obtained);
            (s.p3Point, s.p3Vacuum, s.p3Ingredient) = (st[2].nozzle, st[2].vacuum, st[2].obtained);
            (s.p4Point, s.p4Vacuum, s.p4Ingredient) = (st[3].nozzle, st[3].vacuum, st[3].obtained);
            PhotonNetwork.RegisterPrefab("Ingredients/" + prefab.name, prefab);
        }

        var tc = a.timer = Add<TimeController>(Root("Timer", 0, 3, 3));
        // 60 in single player, 120 otherwise. A caller waiting for the results needs at least this
        // long.
        tc.remainingTime = single ? 60 : 120;
        tc.timerText = Label(tc.gameObject, "Text");
        tc.startButtons = st.Select(s => s.startButton).ToArray();

        var pg = Root("Pooler", 0, 1, 3);
        Add<PhotonView>(pg);
        var pool = a.pooler = Add<ObjPooler>(pg);
        // Only the custom arena gets CustomGameSettings; in the others the pooler's field is null.
        pool.customSettings = a.customSettings = custom ? Add<CustomGameSettings>(pg) : null;
        pool.matchTimeRemaining = tc;
        // Two batter cups, then two of each ingredient and three of each of the five muffin types,
        // so 15 muffins in all.
        pool.ingredients.Add(new ObjPooler.Ingredients { name = "BatterCup", prefab = IngredientPrefabs["BatterCup"], size = 2 });
        foreach (var kind in IngredientKinds)
        {
            pool.ingredients.Add(new ObjPooler.Ingredients { name = kind.entry, prefab = IngredientPrefabs[kind.entry], size = 2 });
        }
        foreach (var kind in MuffinKinds)
        {
            pool.muffins.Add(new ObjPooler.Muffins { name = kind.entry, prefab = MuffinPrefabs[kind.entry], size = 3 });
        }

        var gm = Root("GameManager");
        Add<PhotonView>(gm);
        a.gameManager = Add<GameManager>(gm);
        a.gameManager.playerPrefab = PlayerPrefab;
        // Spawns follow station order, so the first spawn is the red station's.
        a.gameManager.playerSpawns = st.Select(s => s.spawn).ToArray();
        var sg = a.startingGame = Add<StartingGame>(gm);
        // One player is enough to start in single player and two otherwise, with a countdown of 3.
        sg.minPlayers = single ? 1 : 2;
        sg.countdown = 3;
        (sg.redText, sg.blueText, sg.greenText, sg.yellowText) =
            (st[0].countdownText, st[1].countdownText, st[2].countdownText, st[3].countdownText);
        (sg.redLogo, sg.blueLogo, sg.greenLogo, sg.yellowLogo) = (st[0].logo, st[1].logo, st[2].logo, st[3].logo);
        (sg.redCanvas, sg.blueCanvas, sg.greenCanvas, sg.yellowCanvas) = (st[0].canvas, st[1].canvas, st[2].canvas, st[3].canvas);
        sg.PreGameBall = a.preGameBall = Root("PreGameBall", 0, 2, 3);
        Add<PhotonView>(a.preGameBall);
        (sg.lobbyMusic, sg.set, sg.go, sg.matchMusic) = (Sound(gm, "LobbyMusic"), Sound(gm, "Set"), Sound(gm, "Go"), Sound(gm, "MatchMusic"));
        sg.chuteDoor = a.chuteDoor = Root("ChuteDoor", 0, 2.5f, 3);
        sg.pooler = pool;
        sg.timeControl = tc;
        if (custom)
        {
            sg.roomCode = a.roomCode = Root("RoomCode", 0, 3.5f, 3);
            Add<PhotonView>(a.roomCode);
        }

        // Station 0's kitchen: counter, oven with its door, mixing bowl and spatula.
        var s0 = StationAt[0];
        // The box is 0.8 tall and centred at 0.4, so its top is at 0.8. counterSpot at y 0.9 puts
        // a cup just above it, for example at (-3, 0.9, 0) for station 0.
        Box(Root("Counter", s0.x + 1, 0.4f, s0.z), 1, 0.8f, 2);
        a.counterSpot = new Vector3(s0.x + 1, 0.9f, s0.z);
        // With station 0 at (-4, 0, 0) the oven centre is (-2.6, 1.2, 1.6), and ovenSpot is 0.1
        // lower at (-2.6, 1.1, 1.6).
        var o = new Vector3(s0.x + 1.4f, 1.2f, s0.z + 1.6f);
        a.ovenSpot = o - new Vector3(0, 0.1f, 0);
        var ovenGo = Root("Oven", o.x, o.y, o.z);
        Add<ParticleSystem>(ovenGo);
        Add<AudioSource>(ovenGo);
        Add<PhotonView>(ovenGo);
        var oven = a.oven = Add<OvenCook>(ovenGo);
        (oven.cookTime, oven.burnTime, oven.objPooler) = (3, 4, pool);
        (oven.baseMuffinScore, oven.chocolateScore, oven.ingredScore, oven.burntScore) = (10, 5, 3, -5);
        // Only station 0's board gets the oven's points.
        oven.stationScoreboards = new[] { st[0].board };
        (oven.PointsToAdd, oven.PointsToRemove) = (PointsAdd, PointsRemove);
        (oven.ticking, oven.ding, oven.sizle) = (Clip("Ticking"), Clip("Ding"), Clip("Sizzle"));
        a.ovenCount = Add<OvenCount>(ovenGo);
        // A 0.8 trigger cube around the oven's centre.
        Box(ovenGo, 0.8f, 0.8f, 0.8f, true);
        // The shelf is 0.1 thick and centred at 0.95, so its top at 1.0 sits below ovenSpot's 1.1.
        Box(Root("OvenShelf", o.x, o.y - 0.25f, o.z), 0.6f, 0.1f, 0.6f);
        // The door frame and its checker sit at doorClosed (-3.05, 1.2, 1.6), while the door
        // itself starts at doorOpen, 0.45 further out. Moving the door to doorClosed brings it
        // into the frame's trigger.
        a.doorClosed = o - new Vector3(0.45f, 0, 0);
        a.doorOpen = o - new Vector3(0.9f, 0, 0);
        var frame = Root("OvenDoorFrame", a.doorClosed.x, a.doorClosed.y, a.doorClosed.z);
        Box(frame, 0.1f, 0.8f, 0.8f, true);
        var checker = a.doorChecker = Add<OvenDoorChecker>(frame);
        (checker.ovenCookScript, checker.openingDoor, checker.closingDoor) = (oven, Sound(frame, "Opening"), Sound(frame, "Closing"));
        // Tagged OvenDoor, with a solid box rather than a trigger.
        a.door = Root("OvenDoor", a.doorOpen.x, a.doorOpen.y, a.doorOpen.z, "OvenDoor");
        Add<PhotonView>(a.door);
        Box(a.door, 0.05f, 0.8f, 0.8f);
        a.doorHandle = Add<StaticLocation>(Child(a.door, "Handle", -0.05f, 0.3f));
        var stand = Root("MixingBowlStand", s0.x + 1, 0.8f, s0.z - 0.8f);
        var bowl = Child(stand, "MixingBowl", 0, 0.1f);
        a.bowl = Add<MixingBowl>(bowl);
        // The bowl produces the plain muffin prefab.
        a.bowl.MuffinPrefab = MuffinPrefabs["regularMuffin"];
        Ball(bowl, 0.15f, true);
        var spatula = Root("Spatula", s0.x + 1, 0.85f, s0.z + 0.7f);
        a.spatula = Add<SpatulaAudio>(spatula);
        a.spatula.hit = Clip("Spatula Hit");
        Add<AudioSource>(spatula);
        Box(spatula, 0.3f, 0.05f, 0.1f, true);

        // The local VR rig at station 0, and the place to walk into to leave.
        var rig = Root("[VRTK]", s0.x, 1.6f, s0.z);
        Ball(rig, 0.2f, true);
        a.rig = Add<QuitGame>(rig);
        var pd = a.playerDebug = Add<PlayerDebug>(rig);
        pd.VRTK = rig;
        (pd.redHead, pd.redR, pd.redL, pd.p1) = (Child(rig, "RedHead"), Child(rig, "RedR"), Child(rig, "RedL"), st[0].spawn);
        (pd.blueHead, pd.blueR, pd.blueL, pd.p2) = (Part(rig, "BlueHead"), Part(rig, "BlueR"), Part(rig, "BlueL"), st[1].spawn);
        (pd.greenHead, pd.greenR, pd.greenL, pd.p3) = (Part(rig, "GreenHead"), Part(rig, "GreenR"), Part(rig, "GreenL"), st[2].spawn);
        (pd.yellowHead, pd.yellowR, pd.yellowL, pd.p4) = (Part(rig, "YellowHead"), Part(rig, "YellowR"), Part(rig, "YellowL"), st[3].spawn);
        // Tagged ExitTrigger, a 1 by 2 by 1 trigger at (6, 1, -6).
        a.exitTrigger = Root("ExitTrigger", 6, 1, -6, "ExitTrigger");
        Box(a.exitTrigger, 1, 2, 1, true);

        // The launcher exists only in the open arena, index 2.
        if (index == 2)
        {
            a.launcher = Add<InstantLauncher>(Root("InstantLauncher"));
        }
        if (single)
        {
            BuildSinglePlayer(a);
        }
        // Switches on every root at once, the single-player ones included.
        Activate();
        return Arena = a;
    }

    // The single-player parts: debugger, three targets, the results panel and station 0's board saving to it.
    static void BuildSinglePlayer(ArenaScene a)
    {
        // BestScore and NotBestScore both start inactive, so either becoming active marks the end
        // of a match.
        var rg = Root("ScoreResults", -1, 2.5f, -3);
        var r = a.results = Add<ScoreResultsManager>(rg);
        r.BestScore = Part(rg, "BestScore");
        r.BestBestScoreText = Add<Text>(Part(r.BestScore, "BestScoreText"));
        (r.BestParticle1, r.BestParticle2, r.BestParticle3) = (Part(r.BestScore, "Particle1"), Part(r.BestScore, "Particle2"), Part(r.BestScore, "Particle3"));
        r.NotBestScore = Part(rg, "NotBestScore");
        r.NotBestBestScoreText = Add<Text>(Part(r.NotBestScore, "BestScoreText"));
        r.NotBestCurrentScoreText = Add<Text>(Part(r.NotBestScore, "CurrentScoreText"));
        r.TargetScore = Part(rg, "TargetScore");
        r.TargetScoreText = Add<Text>(r.TargetScore);
        r.ClickSFX = Add<AudioSource>(rg);
        // The timer is given the results panel.
        a.timer.scoreResults = r;
        // Added beside the ScoreboardSync already on station 0's board object.
        a.singlePlayerBoard = Add<ScoreboardSyncSaveSinglePlayer>(a.stations[0].board.gameObject);
        a.singlePlayerBoard.ScoreResults = r;
        a.singlePlayer = Add<SinglePlayerDebugger>(Root("SinglePlayerDebugger"));
        a.singlePlayer.StartGame = a.startingGame;

        // Three targets at x -2, 0 and 2, at height 1.5 and z -6.
        a.targets = new SinglePlayerTarget[3];
        for (int i = 0; i < 3; i++)
        {
            var go = Root("Target " + (i + 1), 2 * i - 2, 1.5f, -6);
            var t = a.targets[i] = Add<SinglePlayerTarget>(go);
            // Each target scores only to station 0's board.
            t.ScoreBoards.Add(a.stations[0].board);
            t.TargetCounterText = Label(go, "Counter", 0, 0.8f);
            t.TargetText = Label(go, "Text", 0, 1.1f);
            t.TargetTransform = Child(go, "Target").transform;
            // A 1 by 1 by 1 trigger under the target transform, linked back to its target through
            // SPTarget. This is where a throw has to land.
            var trigger = Child(t.TargetTransform.gameObject, "Trigger");
            Box(trigger, 1, 1, 1, true);
            Add<MuffinTrigger>(trigger).SPTarget = t;
            t.ParticleFX = Fx(Child(go, "FX"));
            (t.AudioSFX, t.VoiceSFX) = (Sound(go, "SFX"), Sound(go, "Voice"));
            t.AudioClips.Add(Clip("Nice Shot"));
            t.AudioClips.Add(Clip("Great Shot"));
        }
    }

    /// <summary>
    /// For example, n = 2 gives "Green Station" at (4, 0, 6), its scoreboard 2.5 up and 1.5 back.
    /// </summary>
    static Station MakeStation(int n)
    {
        var p = StationAt[n];
        var go = Root(Colours[n] + " Station", p.x, p.y, p.z);
        var s = new Station { number = n, spawn = Child(go, "Spawn").transform };
        var board = Child(go, "Scoreboard", 0, 2.5f, -1.5f);
        Add<Text>(board);
        Add<PhotonView>(board);
        var b = s.board = Add<ScoreboardSync>(board);
        (b.IsAnimated, b.parentTransform, b.addPoints, b.subtractPoints) = (true, board.transform, PointsAdd, PointsRemove);
        var area = Child(go, "PlayerAssigner", 0, 1);
        Box(area, 2, 2, 2, true);
        s.assigner = Add<PlayerAssigner>(area);
        (s.assigner.stationNumber, s.assigner.stationScoreBoards) = (n, new[] { b });
        s.startButton = Child(go, "StartButton", 0.8f, 1, -0.8f);
        s.canvas = Child(go, "Canvas", 0, 2, -1);
        s.countdownText = Label(s.canvas, "Countdown");
        s.logo = Child(go, "Logo", 0, 3, -1.5f);
        var vac = Child(go, "Vacuum", 0, 1, 1);
        (s.vacuum, s.obtained) = (Add<Vacuum>(vac), Add<IngredientObtained>(vac));
        // The suction trigger's tag is built from the station number, so station 0 gets
        // "P1Vacuum".
        s.vacuum.vacuumTrigger = Child(vac, "Suction", 0, 0, 0.5f, $"P{n + 1}Vacuum");
        Box(s.vacuum.vacuumTrigger, 0.6f, 0.6f, 0.6f, true);
        s.nozzle = Child(vac, "Nozzle", 0, 0, 0.2f).transform;
        // Station 0's catcher is tagged "P1SuckedUp", a trigger sphere 0.2 ahead of the vacuum.
        Ball(Child(vac, "SuckedUp", 0, 0, 0.2f, $"P{n + 1}SuckedUp"), 0.05f, true);
        return s;
    }

    // ---- Prefabs: made once (again after an engine Reset destroyed them) and registered by path.
    static void MakePrefabs()
    {
        // A null PlayerPrefab means either the first run or a reset. All prefabs are then rebuilt
        // together, not just the missing one.
        if (PlayerPrefab != null)
        {
            return;
        }
        (PointsAdd, PointsRemove) = (MakePoints("PointsToAdd"), MakePoints("PointsToRemove"));
        PlayerPrefab = MakePlayer();
        // The player is registered under its bare name, ingredients under "Ingredients/" and
        // muffins under "Muffins/".
        PhotonNetwork.RegisterPrefab(PlayerPrefab.name, PlayerPrefab);
        // Stored before the loop at 558 so the batter cup is registered along with the four
        // ingredients.
        IngredientPrefabs["BatterCup"] = MakeBatterCup();
        foreach (var kind in IngredientKinds)
        {
            IngredientPrefabs[kind.entry] = MakeIngredient(kind.prefab, kind.type);
        }
        foreach (var prefab in IngredientPrefabs.Values)
        {
            PhotonNetwork.RegisterPrefab("Ingredients/" + prefab.name, prefab);
        }
        foreach (var kind in MuffinKinds)
        {
            var prefab = MuffinPrefabs[kind.entry] = MakeMuffin(kind.prefab, kind.type);
            PhotonNetwork.RegisterPrefab("Muffins/" + prefab.name, prefab);
        }
    }

    static PointsToScore MakePoints(string name)
    {
        var go = Prefab(name);
        var p = Add<PointsToScore>(go);
        p.textString = Add<Text>(go);
        Add<Animator>(go);
        return p;
    }

    /// <summary>
    /// The capsule is centred 1 up with height 1.8, so it spans 0.1 to 1.9.
    /// CharacterControllerBanana starts disabled.
    /// </summary>
    static GameObject MakePlayer()
    {
        var go = Prefab("Player", "Player");
        Add<PhotonView>(go);
        var net = Add<PlayerNetworkControl>(go);
        (net.PlayerIsMine, net.PlayerIsOther, net.DummyCamera) = (Part(go, "PlayerIsMine"), Part(go, "PlayerIsOther"), Part(go, "DummyCamera"));
        Add<ScaleView>(go);
        var body = Add<CapsuleCollider>(go);
        (body.center, body.radius, body.height) = (new Vector3(0, 1, 0), 0.3f, 1.8f);
        Add<PlayerPoints>(go);
        Add<DamageFlash>(go).flash = Part(go, "Flash");
        Add<CharacterControllerBanana>(go).enabled = false;
        return go;
    }

    static GameObject MakeBatterCup()
    {
        // Scale 0.2, so the 0.5 trigger sphere reaches 0.1 in world units.
        var go = Prefab("BatterCup", "BatterCup", 0.2f);
        Add<MeshCollider>(go);
        Ball(go, 0.5f, true);
        Add<Rigidbody>(go);
        Add<PhotonView>(go);
        Add<MeshRenderer>(go);
        // Cups, ingredients and muffins all carry this component, and releasing a held object
        // calls StopGrab on it.
        Add<VRTK_TrackObjectGrabAttach>(go);
        Add<ResetIngred>(go);
        var mc = Add<MuffinCombiner>(go);
        mc.chocolateBatter = Mesh(Child(go, "Chocolate Batter", tag: "Topping"));
        mc.regBatter = Mesh(Child(go, "Reg Batter"));
        foreach (var name in new[] { "banana", "cherry", "blueberry" })
        {
            // The topping names match the lower-case prefab names in IngredientKinds. Each topping
            // starts inactive, 0.4 up, tagged Topping.
            mc.toppings.Add(new MuffinCombiner.Topping { ingredientName = name, toppingObj = Mesh(Child(go, name, 0, 0.4f, 0, "Topping", false)) });
        }
        Add<FloorReset>(go);
        return go;
    }

    static GameObject MakeIngredient(string name, IngredientType type)
    {
        // Scale 0.1 makes the solid 0.5 sphere 0.05 across in world radius. The vacuum references
        // are filled later by each BuildArena.
        var go = Prefab(name, "Ingredient", 0.1f);
        Ball(go, 0.5f);
        Add<Rigidbody>(go);
        Add<PhotonView>(go);
        Add<MeshRenderer>(go);
        Add<VRTK_TrackObjectGrabAttach>(go);
        Add<ResetIngred>(go);
        Add<FloorReset>(go);
        Add<Ingredient>(go).IngredientName = type;
        Add<SuckUpIngredients>(go).suctionStrength = 5;
        return go;
    }

    static GameObject MakeMuffin(string name, Enums.MuffinTypes type)
    {
        // At scale 0.4 the solid 0.5 box is 0.2 wide and the 0.38 trigger sphere is 0.152 in
        // radius.
        var go = Prefab(name, "Muffin", 0.4f);
        Box(go, 0.5f, 0.5f, 0.5f);
        Ball(go, 0.38f, true); // the banana's homing sphere (BananaChangeRadius)
        Add<Rigidbody>(go);
        Add<PhotonView>(go);
        Add<MeshRenderer>(go);
        Add<AudioSource>(go);
        Add<VRTK_TrackObjectGrabAttach>(go);
        var thrown = Add<MuffinThrowTrigger>(go);
        (thrown.timer, thrown.velocityTrigger, thrown.trail) = (10, 2, Part(go, "Trail"));
        Add<MuffinDropReset>(go);
        Add<FloorReset>(go);
        Add<MuffinCollision>(go).hitPlayer = Clip("Hit Player");
        var top = Mesh(Child(go, "Chocolate Top", 0, 0.3f));
        // The chocolate top starts hidden, so its renderer's enabled flag shows whether a baked
        // muffin has chocolate.
        top.GetComponent<MeshRenderer>().enabled = false;
        Add<PhotonView>(top);
        Fx(Child(go, "Splat!"));
        MuffinElement kind;
        if (type == Enums.MuffinTypes.BlueBerry)
        {
            var b = Add<BlueberryMuffin>(go);
            (b.pointsAdded, b.pointsRemoved, b.chocolatePoints, b.delayScatterTimer, b.muffinLiveTime) = (10, -10, 5, 0.3f, 2);
            b.MainChocoTop = top;
            // Three mini muffins are made inactive, for the blueberry muffin to scatter.
            b.miniMuffins = Enumerable.Range(0, 3).Select(i => MakeMiniMuffin(go, i)).ToArray();
            kind = b;
        }
        else if (type == Enums.MuffinTypes.Cherry)
        {
            var c = Add<CherryMuffin>(go);
            (c.pointsAdded, c.pointsRemoved, c.chocolatePoints) = (10, -10, 5);
            (c.cherryDetonationTimer, c.explosionRadius, c.chocolateRadiusMultiply) = (1, 2, 2);
            c.sparkler = Sound(go, "Sparkler");
            (c.regExplosion, c.chocoExplosion) = (Part(go, "Explosion"), Part(go, "Choco Explosion"));
            Add<PhotonView>(c.regExplosion);
            Add<PhotonView>(c.chocoExplosion);
            Fx(Child(go, "Fuse Burn Effect"));
            kind = c;
        }
        else if (type == Enums.MuffinTypes.Banana)
        {
            var b = Add<BananaMuffin>(go);
            (b.pointsAdded, b.pointsRemoved, b.chocolatePoints) = (10, -10, 5);
            (b.muffinLiveTime, b.bananaLiveTime, b.homingStrength, b.activeRadius, b.chocolateThowMultiply) = (4, 3, 3, 3, 3);
            (b.bananaHum, b.gravField, b.bananaActiveParticle) = (Sound(go, "Hum"), Child(go, "Gravity Field"), Part(go, "Active Particle"));
            Part(go, "Point Light");
            b.muffinHitInterface = Child(go, "Hit Interface");
            Add<OPPMNavigation>(b.muffinHitInterface);
            Ball(Child(b.muffinHitInterface, "Collider"), 0.1f, true);
            b.bananaPeel = Part(go, "Banana Peel");
            Add<PhotonView>(b.bananaPeel);
            Fx(Child(b.bananaPeel, "BananaPeel"));
            var peel = Mesh(Child(b.bananaPeel, "BananaPeel 2 (1)"));
            Add<PhotonView>(peel);
            Fx(Child(go, "explode_effect"));
            kind = b;
        }
        else
        {
            // Plain and Burnt both end here. Only MuffinType, set below, tells them apart.
            var b = Add<BasicMuffin>(go);
            (b.pointsAdded, b.pointsRemoved, b.chocolatePoints, b.muffinLiveTime) = (10, -10, 5, 4);
            kind = b;
        }
        // Set after the branch so every kind, whichever component it got, carries its type.
        kind.MuffinType = type;
        return go;
    }

    static GameObject MakeMiniMuffin(GameObject muffin, int i)
    {
        // For i = 0, 1, 2 the x offsets are -0.3, 0 and 0.3. Part leaves each one inactive.
        var go = Part(muffin, "Mini Muffin " + (i + 1), 0.3f * (i - 1), 0, 0.2f);
        Add<PhotonView>(go);
        Add<Rigidbody>(go);
        Ball(go, 0.3f, true);
        Add<MeshRenderer>(go);
        Fx(go);
        Add<OwnershipRequest>(go);
        Add<MiniBlueberryMuffin>(go).MuffinType = Enums.MuffinTypes.BlueBerry;
        var chocolate = Mesh(Child(go, "Chocolate", 0, 0.3f));
        chocolate.GetComponent<MeshRenderer>().enabled = false;
        Add<PhotonView>(chocolate);
        return go;
    }

    // ---- Building helpers.

    // A scene root, kept inactive until the build ends, so Awake sees the fields (as from a scene file).
    static GameObject Root(string name, float x = 0, float y = 0, float z = 0, string tag = null)
    {
        var go = new GameObject(name);
        // Deactivated before any component is added, so none of them wakes until Activate.
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, z);
        // Without a tag the object keeps Unity's default "Untagged".
        go.tag = tag ?? go.tag;
        roots.Add(go);
        return go;
    }

    static void Activate()
    {
        foreach (var go in roots)
        {
            go.SetActive(true);
        }
        // Emptied so the next build activates only its own roots.
        roots.Clear();
    }

    static GameObject Prefab(string name, string tag = null, float scale = 1)
    {
        var go = Prefabs.New(name);
        go.tag = tag ?? go.tag;
        go.transform.localScale = Vector3.one * scale;
        return go;
    }

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, float z = 0, string tag = null, bool active = true)
    {
        var go = new GameObject(name);
        // Parenting with worldPositionStays false, then setting localPosition, makes x, y and z
        // relative to the parent.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, z);
        go.tag = tag ?? go.tag;
        // An inactive child stays hidden even after its root is activated.
        go.SetActive(active);
        return go;
    }

    // An inactive child (shown later by the game).
    static GameObject Part(GameObject parent, string name, float x = 0, float y = 0, float z = 0) => Child(parent, name, x, y, z, null, false);

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    /// <summary>
    /// Adds only a renderer. No mesh or mesh filter goes with it.
    /// </summary>
    static GameObject Mesh(GameObject go)
    {
        Add<MeshRenderer>(go);
        return go;
    }

    static BoxCollider Box(GameObject go, float x, float y, float z, bool trigger = false)
    {
        var c = Add<BoxCollider>(go);
        (c.size, c.isTrigger) = (new Vector3(x, y, z), trigger);
        return c;
    }

    static SphereCollider Ball(GameObject go, float radius, bool trigger = false)
    {
        var c = Add<SphereCollider>(go);
        (c.radius, c.isTrigger) = (radius, trigger);
        return c;
    }

    static ParticleSystem Fx(GameObject go)
    {
        var ps = Add<ParticleSystem>(go);
        // MainModule is a struct, but writes through this copy still reach the particle system.
        var main = ps.main;
        main.duration = 0.5f;
        return ps;
    }

    static Text Label(GameObject parent, string name, float x = 0, float y = 0) => Add<Text>(Child(parent, name, x, y));

    static AudioSource Sound(GameObject parent, string name) => Add<AudioSource>(Child(parent, name));

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static Toggle Toggle(GameObject parent, string name)
    {
        var t = Add<Toggle>(Child(parent, name));
        // Every toggle made here starts on.
        t.isOn = true;
        return t;
    }

    static Transform HandColliders(string name, float x)
    {
        // A hand root rather than a child, so Activate switches it on with the rest of the lobby.
        var hand = Root(name, x, 1.2f, 0.3f);
        Ball(Child(hand, "Collider"), 0.05f, true);
        return hand.transform;
    }
}
