// The start: does the host's part of the game. It builds the levels as a Unity scene would hold them, runs
// the frames, feeds input from typed commands and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Scripts.TortaRa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All state here is static and shared by Main, Command and Show. Setup must run before the others,
/// because Command reads Application.loadedLevel and Show reads objects that only the built levels
/// hold.
/// </summary>
public static class Host
{
    public const string MenuHelp = "menu: play [N], tutorial, examples or quit";
    public const string LevelHelp = "in a level: drag C R C2 R2, wait S, back, click NAME, show or quit";
    /// <summary>
    /// This is the name of the 20 sprite's object. BuildGame gives it to the prefab, and Show finds
    /// its copies by this prefix, since each copy gets "(Clone)" appended to its name.
    /// </summary>
    const string Twenty = "Twenty";

    /// <summary>
    /// BuildResources turns each name into a half-second AudioClip under "Sounds/Sounds/", so a
    /// Resources.Load of that path finds it.
    /// </summary>
    static readonly string[] SoundNames =
        { "pop", "drop2", "gameover", "combo_20_1", "combo_20_2", "combo_20_3", "levelup_20_1", "levelup_20_2", "levelup_20_3" };

    /// <summary>
    /// The seven texts become objects named tutorialText1 to tutorialText7. BuildTutorial stores
    /// each one in the Tutorial field of the same name by reflection, so Tutorial needs a public
    /// field for each, or GetField gives null and SetValue throws.
    /// </summary>
    static readonly string[] TutorialTexts =
    {
        "Drag a tile onto an equal one to merge them.",
        "Merge two equal tiles again.",
        "And once more.",
        "When no two tiles are equal, a new row comes up.",
        "Merge until the next row comes.",
        "Rows also come when the bar runs out.",
        "Clear the board of pairs once more.",
    };

    /// <summary>The buttons as the scene wires them: a name, the object on its panel, the GameUI method.</summary>
    public static readonly List<(string name, GameObject button, Action click)> buttons = new List<(string, GameObject, Action)>();
    /// <summary>
    /// Set by BuildExamples, and read by Show only while level 2 is loaded.
    /// </summary>
    static Transform[] cubes;

    public static void Main()
    {
        Setup();
        Console.WriteLine(Show());
        // The loop ends at end of input, where ReadLine gives null, or at a line that reads quit
        // once trimmed. A word that is not a number makes Command throw FormatException, which is
        // caught below so one bad line does not end the run.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            try { Console.WriteLine(Command(line)); }
            catch (FormatException) { Console.WriteLine("numbers, please: " + line); }
        }
    }

    public static void Setup()
    {
        // Point and the camera's screen-to-world conversion both use these sizes, so touches land
        // on the cells the board printout names.
        Screen.width = 750;
        Screen.height = 1334;
        // Level 0 is the menu and builds no objects; the menu exists only as the help text that
        // Show returns.
        Engine.levels[0] = () => { };
        Engine.levels[1] = BuildGame;
        Engine.levels[2] = BuildExamples;
        // The sound prefab and clips are registered before any level loads. Prefab takes them out
        // of the scene, so they never get Awake or Update, and no Load destroys them.
        Engine.Build(BuildResources);
        Engine.Load(0);
    }

    /// <summary>
    /// Each command is accepted only in the kind of level it belongs to and only with its exact
    /// word count. Anything else gives the help for where the player is. Every accepted command
    /// answers with Show, click included, since Click itself returns Show.
    /// </summary>
    public static string Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parsed with the invariant culture, so "0.5" reads the same in any locale. The word
        // counts checked in the cases below make sure word i exists.
        float N(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        var menu = Application.loadedLevel == 0;
        switch (words.FirstOrDefault())
        {
            // "play" starts from tile 5 and "play 3" from tile 3. A fraction such as "play 3.7" is
            // cut to 3 by the cast.
            case "play" when menu && words.Length < 3: Play(words.Length == 2 ? (int)N(1) : 5); break;
            // The static flag is set before Play, so it is already on when the game level is
            // built.
            case "tutorial" when menu: GameController.ShowTutorial = true; Play(5); break;
            // LoadLevel only queues the level. The first frame of the wait loads it at that
            // frame's end, and the rest of the 15 frames (0.25 s at the default 60 a second) let
            // the new objects' Start run.
            case "examples" when menu: Application.LoadLevel(2); Wait(0.25f); break;
            case "drag" when !menu && words.Length == 5: Drag(N(1), N(2), N(3), N(4)); break;
            case "wait" when !menu && words.Length == 2: Wait(N(1)); break;
            case "back" when !menu: Back(); break;
            case "click" when !menu && words.Length == 2: return Click(words[1]);
            case "show" when !menu: break;
            default: return "not a command here: " + line + "\n" + (menu ? MenuHelp : LevelHelp);
        }
        return Show();
    }

    /// <summary>Starts a game as RestartClicked does: the played-time clock, then level 1.</summary>
    public static void Play(int startFromTile)
    {
        // Set before LoadLevel, so it already holds when level 1 is built.
        GameController.StartFromTile = startFromTile;
        Singleton<PurchaseManager>.Instance.StartGame();
        // Frame multiplies deltaTime by timeScale, so a timeScale left at 0 would stop every
        // scaled clock in the new game.
        Time.timeScale = 1;
        Application.LoadLevel(1);
        Wait(0.25f);
    }

    public static void Wait(float seconds)
    {
        // The frame count is the time divided by the unscaled frame length, rounded: 0.5 s at 60
        // frames a second gives 30 frames. Because it counts unscaled time, a wait still runs
        // frames while the game is paused with timeScale 0.
        for (var i = 0; i < Math.Round(seconds / Time.unscaledDeltaTime); i++) Engine.Frame();
    }

    /// <summary>Presses on board cell (col, row), moves to (col2, row2) a fifth of a cell a frame, releases.</summary>
    public static void Drag(float col, float row, float col2, float row2, bool touch = false)
    {
        // Five steps per cell along the longer axis, plus one. A drag from (1, 1) to (3, 1) takes
        // 2 × 5 + 1 = 11 steps, and a drag of zero length still takes one step, so the division
        // below never divides by zero.
        var steps = (int)(Math.Max(Math.Abs(col2 - col), Math.Abs(row2 - row)) * 5) + 1;
        // Frame 0 presses at the start with Began, and frames 1 to steps move toward the target.
        // The three frames after those keep k at 1, so the pointer rests on the target before the
        // release.
        for (var i = 0; i <= steps + 3; i++)
        {
            var k = Math.Min(i, steps) / (float)steps;
            Point(col + (col2 - col) * k, row + (row2 - row) * k, touch, i == 0 ? TouchPhase.Began : TouchPhase.Moved);
        }
        // With the mouse, this frame still holds the button. The game therefore sees the button go
        // up only in the first frame of the wait below, after the flags are cleared.
        Point(col2, row2, touch, TouchPhase.Ended);
        Input.mouseButton = false;
        Input.touchCount = 0;
        Wait(0.5f);
    }

    /// <summary>One frame with the finger or the held mouse button on board point (col, row).</summary>
    public static void Point(float col, float row, bool touch, TouchPhase phase)
    {
        var camera = Camera.main;
        // The screen's height spans twice the orthographic size in world units. With a size of
        // 6.67 that is 1334 / 2 / 6.67 = 100 pixels a unit, and cell (1, 1) under a camera at (4,
        // 5.5) lands at screen point (75, 217).
        var pixelsPerUnit = Screen.height / 2f / camera.orthographicSize;
        var at = camera.transform.position;
        var screen = new Vector2((col - at.x) * pixelsPerUnit + Screen.width / 2f, (row - at.y) * pixelsPerUnit + Screen.height / 2f);
        Input.touchSupported = touch;
        Input.touchCount = touch ? 1 : 0;
        Input.touch = new Touch { phase = phase, position = screen };
        // Both the touch and the mouse fields get the same point every frame, so the game reads it
        // whichever input it checks. During a touch the mouse button stays up.
        Input.mouseButton = !touch;
        Input.mousePosition = screen;
        Engine.Frame();
    }

    public static void Back()
    {
        // The key flag holds for exactly one frame and is cleared before the wait, so the press is
        // not seen twice.
        Input.escape = true;
        Engine.Frame();
        Input.escape = false;
        Wait(0.5f);
    }

    public static string Click(string name)
    {
        // Several panels have buttons with the same name (restart, exit, ok), so only the first
        // one that can be clicked now is taken. With none, FirstOrDefault gives the default tuple,
        // whose click is null.
        var button = buttons.FirstOrDefault(b => b.name == name && Clickable(b.button));
        if (button.click == null) return "cannot click " + name + ": no such button shows";
        button.click();
        // Half a second of frames lets fades and a queued level load move on before the screen is
        // printed.
        Wait(0.5f);
        return Show();
    }

    /// <summary>
    /// A CanvasGroup with blocksRaycasts off, on the button or on any parent, blocks the click. A
    /// panel at alpha 0 that is still active, and whose groups all block raycasts, still counts as
    /// clickable.
    /// </summary>
    static bool Clickable(GameObject button)
    {
        for (var t = button.transform; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.blocksRaycasts) return false;
        return button.activeInHierarchy;
    }

    public static string Show()
    {
        if (Application.loadedLevel == 0) return MenuHelp;
        var s = new StringBuilder();
        if (Application.loadedLevel == 2)
        {
            foreach (var cube in cubes)
                s.AppendLine($"{cube.gameObject.name}: position {V(cube.position)} rotation {V(cube.eulerAngles)} scale {V(cube.localScale)}");
            return s.ToString().TrimEnd();
        }
        // Tiles are placed by rounding their world position, so a falling or rising tile shows at
        // its nearest cell. Rows 9 down to 0 and columns 1 to 7 are printed, and where two tiles
        // round to the same cell, the first in the list shows.
        var tiles = TilesObjectsManager.instance.allTilesScripts;
        for (var row = 9; row >= 0; row--)
        {
            s.Append(row).Append(" |");
            for (var col = 1; col <= 7; col++)
            {
                var tile = tiles.FirstOrDefault(t => Mathf.Round(t.transform.position.x) == col && Mathf.Round(t.transform.position.y) == row);
                s.Append(tile == null ? "  .  " : Cell(tile.transform.Find("Sprite")));
            }
            s.AppendLine();
        }
        s.AppendLine("      1    2    3    4    5    6    7");
        var ui = UnityEngine.Object.FindObjectOfType<GameUI>();
        var menu = ui.menuPanel.transform;
        var fill = menu.Find("TimeBar/Back/Bar").GetComponent<Image>().fillAmount;
        s.AppendLine($"score {menu.Find("Score/ScoreValue").GetComponent<Text>().text}   best {menu.Find("BestScore/ScoreValue").GetComponent<Text>().text}");
        // The bar's fill is drawn as ten characters. A fill of 0.46 gives Math.Round(4.6) = 5,
        // printed as "#####.....", and a tie such as 0.25 rounds to the even 2.
        s.AppendLine("wave [" + new string('#', (int)Math.Round(fill * 10)).PadRight(10, '.') + "]");
        s.Append("panels: menu");
        // Only panels that are active and not fully faded are listed, each with its alpha to two
        // places, so a panel in mid-fade shows how far it has come.
        var panels = new[] { ("pause", ui.pausePanel), ("lose", ui.losePanel), ("purchase", ui.purchasePanel), ("success", ui.successPanel), ("failed", ui.failedPanel) };
        foreach (var (name, panel) in panels)
        {
            var alpha = panel.GetComponent<CanvasGroup>().alpha;
            if (panel.activeInHierarchy && alpha > 0) s.Append($", {name} {alpha:0.00}");
        }
        s.AppendLine();
        // Sound and debug states are read from what their buttons show: an override sprite on the
        // sound button, and green on the debug button.
        var soundOff = ui.pausePanel.transform.Find("SoundButton").GetComponent<Image>().overrideSprite != null;
        var debugOn = ui.DebugButton.GetComponent<Image>().color == Color.green;
        var fps = UnityEngine.Object.FindObjectOfType<FPSCounter>().GetComponent<TextMesh>().text;
        s.Append($"sound {(soundOff ? "off" : "on")}   debug {(debugOn ? "on" : "off")}   {fps}");
        // FindObjectsOfType returns only components on objects active in the hierarchy, so only
        // the tutorial texts being shown are printed.
        foreach (Text text in UnityEngine.Object.FindObjectsOfType(typeof(Text)))
            if (text.gameObject.name.StartsWith("tutorialText"))
                s.Append($"\ntutorial: {text.text} (alpha {text.color.a:0.00}, at {V(text.transform.position)})");
        foreach (SpriteRenderer sprite in UnityEngine.Object.FindObjectsOfType(typeof(SpriteRenderer)))
            if (sprite.gameObject.name.StartsWith(Twenty))
                s.Append($"\nthe 20 at {V(sprite.transform.position)} scale {V(sprite.transform.localScale)}");
        return s.ToString();
    }

    /// <summary>A tile as its sprite shows it: * while it punches, - linked to the right, | linked below.</summary>
    static string Cell(Transform sprite)
    {
        // A scale more than 0.01 away from 1 means the sprite is in the middle of a punch.
        var punching = Math.Abs(sprite.localScale.x - 1) > 0.01f ? "*" : " ";
        var right = sprite.Find("LinkToRight").gameObject.activeSelf ? "-" : " ";
        var below = sprite.Find("LinkToBottom").gameObject.activeSelf ? "|" : " ";
        // Each cell is five characters wide, like the "  .  " of an empty cell and the column
        // header. A tile showing sprite 12 and linked to the right prints " 12- ", and a missing
        // sprite prints "?" in place of the number.
        return $"{punching}{sprite.GetComponent<SpriteRenderer>().sprite?.name ?? "?",2}{right}{below}";
    }

    /// <summary>
    /// Invariant formatting keeps the decimal point a dot in any locale.
    /// </summary>
    static string V(Vector3 v) => FormattableString.Invariant($"({v.x:0.00}, {v.y:0.00}, {v.z:0.00})");

    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var obj = new GameObject(name);
        // Parenting comes first, so the position set below is relative to the new parent.
        obj.transform.SetParent(parent);
        obj.transform.localPosition = new Vector3(x, y);
        return obj;
    }

    static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component, new() =>
        Make(name, parent, x, y).AddComponent<T>();

    static void BuildResources()
    {
        // The two AudioSource objects become prefabs before the manager does. The manager is then
        // stored at SoundManager.PrefabPath for Resources.Load, and each clip lasts half a second.
        var manager = Make<SoundManager>("SoundManager");
        manager.musicPrefab = Engine.Prefab(Make<AudioSource>("Music").gameObject);
        manager.soundPrefab = Engine.Prefab(Make<AudioSource>("Sound").gameObject);
        Resources.assets[SoundManager.PrefabPath] = Engine.Prefab(manager.gameObject);
        foreach (var name in SoundNames) Resources.assets["Sounds/Sounds/" + name] = new AudioClip { name = name, length = 0.5f };
    }

    static void BuildGame()
    {
        // BuildGame runs on every load of level 1, so the entries from the last game, whose
        // objects Load has destroyed, are dropped first.
        buttons.Clear();
        var camera = Make<Camera>("Main Camera");
        // x = 4 is the middle of columns 1 to 7.
        camera.transform.position = new Vector3(4, 5.5f, -10);
        camera.gameObject.AddComponent<GameCameraSizer>();
        var manager = Make<TilesObjectsManager>("TilesObjectsManager");
        // The manager's lists start empty rather than null, so Show can search them before the
        // first tile exists.
        manager.allTilesObjects = new GameObject[0];
        manager.allTilesScripts = new TileScript[0];
        var game = Make<GameController>("GameController");
        game.tilesRoot = Make("Tiles").transform;
        game.enableSpawning = game.enableSpawningIfNoMoves = game.enableSpawningOnTimer = true;
        game.tilePrefab = TilePrefab();
        game.matchEffectPrefab = Engine.Prefab(Make("MatchEffect"));
        var twenty = Make<SpriteRenderer>(Twenty);
        twenty.sprite = new Sprite { name = "20" };
        game.sprite20Prefab = Engine.Prefab(twenty.gameObject);
        game.tutorial = BuildTutorial(game.tilePrefab);
        BuildUI();
        Make<TextMesh>("FPS", null, 1, 12).gameObject.AddComponent<FPSCounter>();
        Make<JavaCallback>("JavaCallback");
    }

    static GameObject TilePrefab()
    {
        var tile = Make<TileScript>("Tile");
        tile.fallSpeed = 12;
        tile.upSpeed = 4;
        // The sprites are named "1" to "20" in order, so Cell prints the sprite's name.
        tile.sprites = Enumerable.Range(1, 20).Select(i => new Sprite { name = i.ToString() }).ToArray();
        var sprite = Make<SpriteRenderer>("Sprite", tile.transform).transform;
        // Cell finds these two children by name and reads whether they are active; both start
        // hidden.
        Make("LinkToRight", sprite).SetActive(false);
        Make("LinkToBottom", sprite).SetActive(false);
        return Engine.Prefab(tile.gameObject);
    }

    static GameObject BuildTutorial(GameObject tilePrefab)
    {
        var tutorial = Make<Tutorial>("Tutorial");
        tutorial.Tiles1 = Make("Tiles1", tutorial.transform);
        var values = new[] { 1, 1, 2, 3, 4 };
        for (var i = 0; i < values.Length; i++)
        {
            // Instantiate puts each copy at (i + 1, 1) in the world, and SetParent keeps that
            // position, so the values 1, 1, 2, 3, 4 lie in cells 1 to 5 of row 1.
            var tile = UnityEngine.Object.Instantiate(tilePrefab, new Vector3(i + 1, 1), Quaternion.identity);
            tile.transform.SetParent(tutorial.Tiles1.transform);
            tile.GetComponent<TileScript>().value = values[i];
        }
        tutorial.Tiles1.SetActive(false);
        for (var i = 0; i < TutorialTexts.Length; i++)
        {
            var text = Make<Text>("tutorialText" + (i + 1), tutorial.transform, 4, 10);
            text.text = TutorialTexts[i];
            text.gameObject.SetActive(false);
            // Reflection matches the object's name to a field of Tutorial, so renaming either side
            // breaks this step.
            typeof(Tutorial).GetField(text.gameObject.name).SetValue(tutorial, text.gameObject);
        }
        // The tutorial object is built inactive, so its scripts get no Awake until something
        // activates it.
        tutorial.gameObject.SetActive(false);
        return tutorial.gameObject;
    }

    static void BuildUI()
    {
        var ui = Make<GameUI>("GameUI");
        var menu = ui.menuPanel = Make("menuPanel");
        // Show reads the bar and the two scores through these exact paths: TimeBar/Back/Bar,
        // Score/ScoreValue and BestScore/ScoreValue.
        Make<Image>("Bar", Make("Back", Make("TimeBar", menu.transform, 4, 9.5f).transform).transform);
        Make<Text>("ScoreValue", Make("Score", menu.transform, 2, 10.5f).transform).gameObject.AddComponent<ScoreImage>();
        Make<Text>("ScoreValue", Make("BestScore", menu.transform, 6, 10.5f).transform).gameObject.AddComponent<ScoreImage>();
        Button("pause", menu, ui.ShowPause);
        // Click uses the short name "debug", while Show finds the object as "DebugButton"; the
        // sound button below is split the same way.
        ui.DebugButton = Button("debug", menu, ui.DebugModeClicked, "DebugButton");
        ui.soundOffSprite = new Sprite { name = "SoundOff" };
        // As Panel sets them, the pause and lose panels start active at alpha 1, and the other
        // three start inactive at alpha 0.
        var pause = ui.pausePanel = Panel("pausePanel", true);
        Button("resume", pause, ui.HidePause);
        Button("sound", pause, ui.SoundClicked, "SoundButton");
        Button("restart", pause, ui.RestartClicked);
        Button("exit", pause, ui.ExitClicked);
        var lose = ui.losePanel = Panel("losePanel", true);
        Button("restart", lose, ui.RestartClicked);
        Button("exit", lose, ui.ExitClicked);
        var purchase = ui.purchasePanel = Panel("purchasePanel", false);
        Button("sms", purchase, ui.SendSMSButtonClicked);
        Button("cancel", purchase, ui.CancelButtonClicked);
        // Both of these buttons are named "ok"; Click takes the one on the panel that is shown.
        Button("ok", ui.successPanel = Panel("successPanel", false), ui.CancelSuccessButtonClick);
        Button("ok", ui.failedPanel = Panel("failedPanel", false), ui.CancelFailedButtonClicked);
    }

    static GameObject Panel(string name, bool shown)
    {
        var panel = Make<CanvasGroup>(name);
        // Alpha and active state are set together, so a panel starts either fully shown or not
        // shown at all.
        panel.alpha = shown ? 1 : 0;
        panel.gameObject.SetActive(shown);
        return panel.gameObject;
    }

    static GameObject Button(string name, GameObject panel, Action click, string objectName = null)
    {
        // The button is found by objectName in the scene and by name in Click.
        var button = Make<Image>(objectName ?? name, panel.transform).gameObject;
        buttons.Add((name, button, click));
        return button;
    }

    static void BuildExamples()
    {
        var basics = Make<Basics>("Basics");
        basics.cubeA = Make("Cube A", null, -2, 0).transform;
        basics.cubeB = Make("Cube B", null, 2, 0).transform;
        var sequences = Make<Sequences>("Sequences");
        sequences.target = Make("Sequence target", null, 0, -2).transform;
        // Show lists the cubes in this order.
        cubes = new[] { basics.cubeA, basics.cubeB, sequences.target };
    }
}
