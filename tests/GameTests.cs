/*
 * Tests that drive the game through the Host helper (play, drag, point, wait and text commands)
 * and step it with Engine.Frame, then check the tiles on the board, the screen text,
 * Time.timeScale and what the game writes to the console. The constructor sets up fresh shared
 * state before each test: a new PlayerPrefs file, cleared flags, a fixed random seed and console
 * output captured into a writer. Sounds, Java calls and phone events are checked as lines in that
 * capture, such as "sound: pop". Spawn and EmptyBoard let a test lay out its own tiles on a board
 * where no rows arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.TortaRa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    /// <summary>
    /// Receives everything the game writes to Console after the constructor redirects output here,
    /// so tests can search it for lines such as "sound: gameover" or "java: logEvent(...)".
    /// </summary>
    readonly StringWriter said = new StringWriter();

    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every test. The path is set
    /// before DeleteAll so that only the new temp file is cleared, and Random.InitState(7) makes
    /// new row values repeat from run to run. Host.Setup runs last, after every flag it may read
    /// has been reset.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Singleton<PurchaseManager>.Instance.StopPauseGame();
        PlayerPrefs.DeleteAll();
        Console.SetOut(said);
        AndroidJavaObject.smsPaid = false;
        GameUI.DebugMode = false;
        Time.timeScale = 1;
        Random.InitState(7);
        Host.Setup();
    }

    /// <summary>
    /// xUnit calls this after each test; it removes the temp PlayerPrefs file made in the
    /// constructor.
    /// </summary>
    public void Dispose() => File.Delete(PlayerPrefs.path);

    /// <summary>
    /// Read again on every use, so counts reflect tiles added or destroyed since the last frame.
    /// </summary>
    static TileScript[] Tiles => TilesObjectsManager.instance.allTilesScripts;

    /// <summary>
    /// col and row become world x and y, for example Spawn(3, 1, 1) puts a 3 at (1, 1). The value
    /// is set after the prefab copy exists and has been placed under the game's tile root.
    /// </summary>
    static TileScript Spawn(int value, float col, float row)
    {
        var tile = Object.Instantiate(GameController.instance.tilePrefab, new Vector3(col, row), Quaternion.identity);
        tile.transform.SetParent(GameController.instance.tilesRoot);
        var script = tile.GetComponent<TileScript>();
        script.value = value;
        return script;
    }

    /// <summary>A game whose board holds only the tiles that the test spawns, with no rows coming.</summary>
    static void EmptyBoard()
    {
        // With 5, play starts with two rows of 7 tiles (see the test after a restart, which counts
        // 14).
        Host.Play(5);
        GameController.instance.enableSpawning = false;
        // Unity carries out Destroy only at the end of a frame, so the Engine.Frame below is
        // needed before Tiles stops listing them.
        foreach (var tile in Tiles) Object.Destroy(tile.gameObject);
        Engine.Frame();
    }

    /// <summary>
    /// Passes when the largest per-axis difference is at most within; for example, expected (2, 1,
    /// 0) and actual (2.05, 0.93, 0) differ by at most 0.07, which passes at the default of 0.1.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.1f)
    {
        var d = expected - actual;
        Assert.True(Math.Max(Math.Abs(d.x), Math.Max(Math.Abs(d.y), Math.Abs(d.z))) <= within, $"expected {expected}, was {actual}");
    }

    /// <summary>The settings as a new run reads them from the file: a second SoundManager, kept, since destroying one ends sound.</summary>
    static SoundManager NewRunsSoundManager()
    {
        // The path is assigned again just before the second manager is created, so the settings it
        // reads come by way of that file.
        PlayerPrefs.path = PlayerPrefs.path;
        var manager = Object.Instantiate(Resources.Load<GameObject>(SoundManager.PrefabPath));
        Object.DontDestroyOnLoad(manager);
        return manager.GetComponent<SoundManager>();
    }

    /// <summary>
    /// Single throws when the screen has no line starting with "panels", or more than one, so
    /// either case fails the test.
    /// </summary>
    static string Panels(string screen) => screen.Split('\n').Single(l => l.StartsWith("panels"));

    /// <summary>
    /// For "play 10" the board holds 3 rows of 7 (21 tiles), the top row at y = 3, and exactly one
    /// tile with value 10. BestScore is set first so the score line shows "best 17".
    /// </summary>
    [Theory]
    [InlineData(4, 5, 2)]
    [InlineData(10, 10, 3)]
    [InlineData(15, 15, 4)]
    public void PlayStartsWithItsRowsAndStartingTile(int n, int start, int rows)
    {
        PlayerPrefs.SetInt("BestScore", 17);
        var screen = Host.Command("play " + n);
        // Each row holds 7 tiles, so the tile count is rows times 7.
        Assert.Equal(rows * 7, Tiles.Length);
        Assert.Equal(rows, Tiles.Max(t => t.transform.position.y));
        var startTile = Assert.Single(Tiles, t => t.value == start);
        Assert.Equal(start.ToString(), startTile.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Contains($"score {start}   best 17", screen);
    }

    [Fact]
    public void DragMovesATileWithinItsSpaceAndALinkedPairTogether()
    {
        EmptyBoard();
        var three = Spawn(3, 1, 1);
        Spawn(5, 3, 1);
        // The 5 at x = 3 blocks the 3, so a drag toward x = 4 leaves it at x = 2; the touch drag
        // back to (1.4, 1.3) settles it on (1, 1).
        Host.Drag(1, 1, 4, 1);
        Near(new Vector3(2, 1), three.transform.position);
        Host.Drag(2, 1, 1.4f, 1.3f, touch: true);
        Near(new Vector3(1, 1), three.transform.position);

        var two = Spawn(2, 5, 1);
        var four = Spawn(4, 6, 1);
        two.tilesLinked.Add(four.gameObject);
        four.tilesLinked.Add(two.gameObject);
        // Moving the 4 one column right brings the linked 2 along, and the screen draws the pair
        // as "2-   4".
        Assert.Contains("  2-   4  ", Host.Command("drag 6 1 7 1"));
        Near(new Vector3(6, 1), two.transform.position);
        Near(new Vector3(7, 1), four.transform.position);

        // Held up by the 4, the pair comes down onto a 2 under the 2, whose Update runs first.
        Host.Point(7, 1, false, TouchPhase.Began);
        // Ten moves of 0.2 lift the 4 to y = 3 before the 2 is spawned under the 2 of the pair.
        for (var i = 1; i <= 10; i++) Host.Point(7, 1 + i * 0.2f, false, TouchPhase.Moved);
        Spawn(2, 6, 1);
        Host.Wait(0.25f);
        Host.Point(7, 1, false, TouchPhase.Moved);
        // Clearing the mouse button releases the drag that began with TouchPhase.Began.
        Input.mouseButton = false;
        Near(new Vector3(7, 1), four.transform.position);
    }

    [Fact]
    public void EqualTilesMergeAndTwo19sMakeA20ThatFliesToTheScore()
    {
        EmptyBoard();
        Spawn(5, 1, 1);
        Spawn(5, 2, 1);
        // Two 5s merge into a 6, and the score line follows the new tile.
        Assert.Contains("score 6", Host.Command("drag 2 1 1 1"));
        Assert.Equal(6, Assert.Single(Tiles).value);
        Assert.Contains("sound: combo_20_1", said.ToString());

        Spawn(19, 3, 1);
        Spawn(19, 4, 1);
        // Two 19s make a 20 that leaves the board, so the 6 remains the only tile in Tiles.
        Assert.Contains("score 7", Host.Command("drag 4 1 3 1"));
        Assert.Equal(6, Assert.Single(Tiles).value);
        // The 20 is no longer a tile, so it is found by its sprite name among all sprite
        // renderers.
        var twenty = Object.FindObjectsOfType(typeof(SpriteRenderer)).Cast<SpriteRenderer>().Single(s => s.sprite.name == "20");
        var punched = false;
        var last = twenty.transform.position;
        // Steps frames until Unity reports the 20's renderer as destroyed, noting whether it ever
        // scaled past 1.2 and where it was last seen.
        for (; twenty != null; Engine.Frame())
        {
            punched |= twenty.transform.localScale.x > 1.2f;
            last = twenty.transform.position;
        }
        Assert.True(punched);
        // The 20 must end within 0.4 of the score position, taken at z = -1.
        Near(Object.FindObjectOfType<GameUI>().GetScorePosition() with { z = -1 }, last, 0.4f);
    }

    /// <summary>
    /// 9 + 9 makes 10 and 14 + 14 makes 15, which count as level-ups; 10 + 10 makes 11, which plays
    /// a combo sound and gives no punch.
    /// </summary>
    [Theory]
    [InlineData(9, "levelup_20_1", true)]
    [InlineData(14, "levelup_20_2", true)]
    [InlineData(10, "combo_20_2", false)]
    public void LevelUpsSoundAndPunchAt10And15(int value, string sound, bool levelUp)
    {
        EmptyBoard();
        Spawn(value, 1, 1);
        Spawn(value, 2, 1);
        Host.Drag(2, 1, 1, 1);
        Assert.Contains("sound: " + sound, said.ToString());
        Assert.DoesNotContain(levelUp ? "combo" : "levelup", said.ToString());
        var sprite = Assert.Single(Tiles).transform.Find("Sprite");
        var punch = 0f;
        // Over 30 frames, keeps the largest distance of the sprite's x scale from 1; a level-up
        // must pass 0.1 and the scale must return to 1.
        for (var i = 0; i < 30; i++, Engine.Frame()) punch = Math.Max(punch, Math.Abs(sprite.localScale.x - 1));
        Assert.Equal(levelUp, punch > 0.1f);
        Assert.Equal(1, sprite.localScale.x, 3);
    }

    [Fact]
    public void RowsComeOnTheTimerSlowerInDebugModeAndWhenNoMovesAreLeft()
    {
        Host.Play(5);
        var count = Tiles.Length;
        // At 12.5 s the wave bar shows but no row has come; half a second later, at 13 s, a row of
        // 7 arrives.
        Assert.Contains("wave [..........]", Host.Command("wait 12.5"));
        Assert.Equal(count, Tiles.Length);
        Host.Wait(0.5f);
        Assert.Equal(count + 7, Tiles.Length);
        Assert.Contains("debug on", Host.Command("click debug"));
        // With debug mode on, another 13 s brings no row.
        Host.Wait(13);
        Assert.Equal(count + 7, Tiles.Length);

        EmptyBoard();
        GameController.instance.enableSpawning = true;
        Spawn(1, 1, 1);
        Spawn(2, 2, 1);
        // A 1 next to a 2 leaves no equal tiles to match, so one frame later a row of 7 comes: 2 +
        // 7 = 9 tiles.
        Engine.Frame();
        Assert.Equal(9, Tiles.Length);
    }

    [Fact]
    public void ATileOverTheTopStopsTimeAndShowsTheLosePanel()
    {
        EmptyBoard();
        // Column 1 is stacked from row 1 to row 9 with values 2, 1, 2, 1 and so on, so no two
        // stacked neighbours are equal and nothing merges; row 9 is over the top.
        for (var row = 1; row <= 9; row++) Spawn(row % 2 + 1, 1, row);
        Assert.Contains("lose 1.00", Host.Command("wait 1"));
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("sound: gameover", said.ToString());
    }

    [Fact]
    public void PauseAndResumeFromTheButtonAndTheBackKey()
    {
        Host.Play(5);
        Assert.Contains("pause 1.00", Host.Command("click pause"));
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("panels: menu", Panels(Host.Command("click resume")));
        Assert.Equal(1, Time.timeScale);
        // The back key pauses the game the same way the pause button does, and is logged as the
        // app going to the background.
        Assert.Contains("pause 1.00", Host.Command("back"));
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("phone: the app went to the background", said.ToString());
    }

    [Fact]
    public void SoundOffMutesEffectsOutlivesARunAndShowsOnTheButton()
    {
        Host.Play(5);
        Host.Command("click pause");
        // Muted effects are still logged, tagged "(muted)".
        Assert.Contains("sound off", Host.Command("click sound"));
        SoundManager.Instance.PlaySound("pop");
        Assert.Contains("sound: pop (muted)", said.ToString());

        // A manager that reads the saved settings again also finds sound muted.
        Assert.True(NewRunsSoundManager().GetSoundMuted());

        Host.Command("click restart");
        // After the restart, the sound button still shows the saved "sound off".
        Assert.Contains("sound off", Host.Command("click pause"));
        Assert.Contains("sound on", Host.Command("click sound"));
    }

    [Fact]
    public void RestartWithAccessStartsANewGameAndExitGoesToTheMenu()
    {
        Host.Play(5);
        var game = GameController.instance;
        Host.Command("click pause");
        Host.Command("click restart");
        // A restart replaces the GameController instance and starts again with two rows of 7.
        Assert.NotSame(game, GameController.instance);
        Assert.Equal(14, Tiles.Length);
        Assert.Equal(1, Time.timeScale);
        Host.Command("click pause");
        Assert.Equal(Host.MenuHelp, Host.Command("click exit"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TheFreePlayTimeEndsInThePurchaseBox()
    {
        Host.Play(5);
        Host.Command("click debug"); // rows come slower, so one game outlasts the free time
        // Stops 2 s short of the free time, with the game still running.
        Host.Wait(PurchaseManager.FreePlayTime - 2);
        Assert.Equal(1, Time.timeScale);
        Object.Destroy(Singleton<PurchaseManager>.Instance.gameObject); // the run ends without a pause
        Engine.Frame();
        Host.Command("click pause");
        Host.Command("click restart"); // with a new PurchaseManager on the same PlayerPrefs
        // The new run adds the 2 s that remain, so within 3 s the purchase box appears and time
        // stops.
        Assert.Contains("purchase 1.00", Host.Command("wait 3"));
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("java: logEvent(Show_purchase_box)", said.ToString());

        // With smsPaid false the SMS purchase fails and the game logs "not paid".
        Assert.Contains("failed 1.00", Host.Command("click sms"));
        Assert.Contains("not paid", said.ToString());
        Host.Command("click ok");
        Assert.Equal(Host.MenuHelp, Host.Command("click restart"));
        // Until payment succeeds, starting a game shows the purchase panel again.
        Assert.Contains("purchase", Panels(Host.Command("play")));

        AndroidJavaObject.smsPaid = true;
        Assert.Contains("success 1.00", Host.Command("click sms"));
        Host.Command("click ok");
        Assert.Contains("java: logEvent(Start_game)", said.ToString());
        Assert.Equal("panels: menu", Panels(Host.Command("wait 1")));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TheTutorialGoesThroughItsSevenTextsThenPlaysOnATimer()
    {
        Host.Command("tutorial");
        // Reads the fields tutorialText1 to tutorialText7 from the tutorial by reflection and
        // takes the Text on each.
        var texts = Enumerable.Range(1, 7).Select(i => ((GameObject)typeof(Tutorial).GetField("tutorialText" + i).GetValue(Tutorial.instance)).GetComponent<Text>()).ToArray();
        // The last text that is active, or null when none is shown.
        Text Shown() => texts.LastOrDefault(t => t.gameObject.activeSelf);
        var seen = new List<Text>();
        // Up to 300 rounds of 0.5 s (150 s), ending once all 7 texts have been seen and none is
        // shown. Each round notes a newly shown text and matches the first two tiles that share a
        // value, which moves the tutorial on.
        for (var i = 0; i < 300 && !(seen.Count == 7 && Shown() == null); i++)
        {
            if (Shown() is Text text && !seen.Contains(text)) seen.Add(text);
            var pair = Tiles.GroupBy(t => t.value).FirstOrDefault(g => g.Count() > 1);
            if (pair != null) GameController.instance.MatchTiles(pair.First().gameObject, pair.Last().gameObject);
            Host.Wait(0.5f);
        }
        // The texts must have appeared in order, 1 to 7, each once.
        Assert.Equal(texts, seen);
        var count = Tiles.Length;
        Host.Wait(13);
        Assert.True(Tiles.Length >= count + 7);
    }

    [Fact]
    public void SoundManagerLimitsCopiesAndEffectsAndPausesPausableOnes()
    {
        Host.Wait(1);
        var manager = SoundManager.Instance;
        for (var i = 0; i < 4; i++) manager.PlaySound("pop");
        // Four pops leave 3, so a fourth copy of one effect is not added.
        Assert.Equal(3, manager.sounds.Count);
        foreach (var name in new[] { "drop2", "gameover", "combo_20_1", "combo_20_2", "combo_20_3", "levelup_20_1", "levelup_20_2" })
            manager.PlaySound(name);
        // The seven other names would bring 3 to 10, but only 9 play, so the total number of
        // effects is limited too.
        Assert.Equal(9, manager.sounds.Count);

        // After a second the earlier effects have ended, which leaves the next drop2 as the only
        // entry.
        Host.Wait(1);
        manager.PlaySound("drop2", true);
        var drop = manager.sounds.Single();
        Time.timeScale = 0;
        Host.Wait(1);
        // A pausable sound stops while timeScale is 0 but stays in the list, and one frame at
        // timeScale 1 resumes it.
        Assert.False(drop.isPlaying);
        Assert.Contains(drop, manager.sounds);
        Time.timeScale = 1;
        Engine.Frame();
        Assert.True(drop.isPlaying);
    }

    [Fact]
    public void MusicFadesBetweenTracksAndSettingsAreSavedAndFollowed()
    {
        var manager = SoundManager.Instance;
        // Registers two 100 s clips in the Resources table so PlayMusic can load them by name.
        Resources.assets["Sounds/Music/A"] = new AudioClip { name = "A", length = 100 };
        Resources.assets["Sounds/Music/B"] = new AudioClip { name = "B", length = 100 };
        manager.PlayMusic("A");
        var a = manager.musics.Single();
        Host.Wait(manager.FadeTime);
        Assert.Equal(1, a.volume, 3);
        manager.PlayMusic("A");
        // Asking again for the track that is already playing keeps the same source.
        Assert.Same(a, manager.musics.Single());
        manager.PlayMusic("B");
        var b = manager.musics.Single();
        Host.Wait(manager.FadeTime / 2);
        // Halfway through the fade, A has dropped below 0.9 and B has risen above 0.1.
        Assert.True(a.volume < 0.9f && b.volume > 0.1f);
        manager.SetMusicVolume(0.25f);
        Host.Wait(manager.FadeTime);
        Assert.Equal(0.25f, b.volume);
        // Unity's == reports a destroyed object as null, so this checks that A's source is gone
        // once the fade ends.
        Assert.True(a == null);

        var external = new GameObject("external").AddComponent<AudioSource>();
        manager.AddToExternalSounds(external);
        manager.SetSoundMuted(true);
        manager.SetMusicMuted(true);
        // Muting sound reaches registered external sources, and muting music reaches the playing
        // track.
        Assert.True(external.mute && b.mute);
        var readBack = NewRunsSoundManager();
        Assert.Equal((0.25f, true, true), (readBack.GetMusicVolume(), readBack.GetMusicMuted(), readBack.GetSoundMuted()));
        // SoundManager.Instance outlives this test, so its settings and external list are set back
        // for later tests.
        manager.SetSoundMuted(false);
        manager.SetMusicMuted(false);
        manager.SetMusicVolume(1);
        manager.RemoveFromExternalSounds(external);
    }

    [Fact]
    public void FpsCounterCameraSizerAndJavaCallbackShowTheirPart()
    {
        Host.Play(5);
        Host.Command("click pause");
        Assert.Contains("FPS=60", Host.Command("click resume"));
        // The expected camera size works out to 1334 / 2 / 100 = 6.67.
        Assert.Equal(1334f / 750 * 750 / 100 / 2, Camera.main.orthographicSize, 3);
        Assert.Contains("Unity callback from Java", said.ToString());
    }

    [Fact]
    public void TheDOTweenExamplesMoveTheirCubesAndBringThemBack()
    {
        Host.Command("examples");
        var basics = Object.FindObjectOfType<Basics>();
        var target = Object.FindObjectOfType<Sequences>().target;
        // At 0.75 s the cubes and target are at their middle positions, and the target has turned
        // 135 degrees about y.
        Host.Wait(0.75f);
        Near(new Vector3(-4, 2), basics.cubeA.position);
        Near(new Vector3(0, 2), basics.cubeB.position);
        Near(new Vector3(2, 2), target.position);
        Near(new Vector3(0, 135, 0), target.eulerAngles, 3);
        Host.Wait(1);
        Near(new Vector3(-2, 0), basics.cubeA.position);
        Near(new Vector3(2, 0), basics.cubeB.position);
        Near(new Vector3(4, 2), target.position);
        Near(new Vector3(1, 0.2f, 1), target.localScale);
        // By 8.25 s the target is back at (0, -2) with no rotation and unit scale, checked
        // exactly.
        Host.Wait(6.5f);
        Assert.Equal((new Vector3(0, -2), Vector3.zero, new Vector3(1, 1, 1)), (target.position, target.eulerAngles, target.localScale));
    }

    [Fact]
    public void NewRowValuesAvoidTheTileAboveAndTheRowsLastValues()
    {
        Host.Play(12);
        // Three 13 s timers add three rows to the three that play 12 starts with, six in all.
        Host.Wait(13 * 3);
        var columns = Tiles.GroupBy(t => t.transform.position.x).Select(c => c.OrderBy(t => t.transform.position.y).Select(t => t.value).ToArray());
        var rows = Tiles.GroupBy(t => Mathf.Round(t.transform.position.y)).ToArray();
        Assert.Equal(6, rows.Length);
        Assert.All(rows, row => Assert.Equal(7, row.Select(t => t.value).Distinct().Count()));
        // Pairs each tile in a column with the one above it; no such pair may share a value.
        Assert.All(columns, column => Assert.DoesNotContain(column.Zip(column.Skip(1)), pair => pair.First == pair.Second));
    }

    [Theory]
    [InlineData(5, 0)]
    [InlineData(12, 1)]
    [InlineData(17, 2)]
    public void LinksComeFromTile10AndOnePerTileUnder15(int start, int mostLinksOfATileUpTo2)
    {
        Host.Play(start);
        Host.Wait(13 * 5);
        // Starting at 5 no tile has a link, at 12 no tile has more than one, and at 17 some tile
        // has two or more; capping at 2 lets one number say this.
        Assert.Equal(mostLinksOfATileUpTo2, Math.Min(2, Tiles.Max(t => t.tilesLinked.Count)));
    }

    [Fact]
    public void EqualTilesDoNotBlockEachOtherButAFreshTileDoes()
    {
        EmptyBoard();
        var three = Spawn(3, 1, 1);
        // This 3 has been on the board for half a second before the second 3 is spawned fresh next
        // to it.
        Host.Wait(0.5f);
        Spawn(3, 2, 1);
        Host.Point(1, 1, false, TouchPhase.Began);
        for (var i = 1; i <= 5; i++) Host.Point(1 + i * 0.2f, 1, false, TouchPhase.Moved);
        // The fresh 3 holds the first one back at x = 1 even though their values are equal.
        Assert.Equal(1, three.transform.position.x, 3);
        // Pointing at x = 2 six more times lets the drag go through, and the two 3s become one 4.
        for (var i = 0; i < 6; i++) Host.Point(2, 1, false, TouchPhase.Moved);
        Input.mouseButton = false;
        Host.Wait(0.5f);
        Assert.Equal(4, Assert.Single(Tiles).value);
    }

    [Fact]
    public void AMatchNeedsOneColumnOneRowAndOneValue()
    {
        EmptyBoard();
        Spawn(2, 1, 1);
        Spawn(2, 2, 1);
        Spawn(3, 4, 1);
        Spawn(5, 4, 2);
        Spawn(6, 6, 1);
        Spawn(6, 6, 2);
        Host.Wait(1);
        // The 2s side by side and the 3 under a 5 stay as they are; only the equal 6s stacked in
        // one column merge, into a 7.
        Assert.Equal(new[] { 2, 2, 3, 5, 7 }, Tiles.Select(t => t.value).OrderBy(v => v));
    }
}
