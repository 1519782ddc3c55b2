/*
 * Runs the tile-merging game loop: tiles at the same spot with equal values merge into one tile of
 * value+1, and rows of seven new tiles spawn at y = 0 either when no two tiles share a value or on
 * a timer. currentMaxTile serves as the score. Each LateUpdate first scans for matches, also
 * checking whether any tile passed the top, which ends the game, and then decides whether to
 * spawn. Wave spawning picks a value per column and may link some neighbouring new tiles through
 * their tilesLinked lists. GameUI reads the score and wave timer through the static instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.TortaRa;
using DG.Tweening;
 		 
using UnityEngine;
using Random = UnityEngine.Random;

public class GameController : MonoBehaviour
{
    public Transform tilesRoot;

    public bool enableSpawning;
    public bool enableSpawningIfNoMoves;
    public bool enableSpawningOnTimer;
    /// <summary>
    /// Seconds between timed waves, set by UpdateTimeToSpawnNewWave from currentMaxTile.
    /// </summary>
    public float timeToSpawnNewWave;
    /// <summary>
    /// Seconds accumulated toward the next timed wave; GameUI turns it into the wave bar fill.
    /// </summary>
    public float waveTimer;

    public GameObject tilePrefab;
    public GameObject matchEffectPrefab;
    public GameObject sprite20Prefab;
    public GameObject tutorial;
    /// <summary>
    /// Highest tile value reached and the score; outside the tutorial Start overwrites it with
    /// StartFromTile, and it drives wave count, link count, value range and spawn interval.
    /// </summary>
    public int currentMaxTile = 5;

    /// <summary>
    /// Set in Awake; GameUI reads score and wave timing through it.
    /// </summary>
    public static GameController instance;
    /// <summary>
    /// Static so it survives scene reloads; Start consumes it once and clears it.
    /// </summary>
    public static bool ShowTutorial = false;
    /// <summary>
    /// Starting tile value for non-tutorial games, clamped to 5..20 in Start.
    /// </summary>
    public static int StartFromTile = 5;

    /// <summary>
    /// Values already handed out in the wave being spawned, newest first; GetRandomValue avoids
    /// them while it can.
    /// </summary>
    List<int> _lastRandomValues = new List<int>(8);
    private bool _tutorial;
    /// <summary>
    /// Set once the lose panel has been shown, so ShowLose runs only once per game.
    /// </summary>
    private bool _finished;

    // Use this for initialization
    public void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
    }

    public void Start()
    {
        System.GC.Collect();

        // Stores the inspector's starting value as best score if no higher one is saved.
        if (PlayerPrefs.GetInt("BestScore") < currentMaxTile)
            PlayerPrefs.SetInt("BestScore", currentMaxTile);

        StartFromTile = Mathf.Clamp(StartFromTile, 5, 20);

        // The tutorial runs with automatic spawning off; clearing the static flag makes the next
        // scene load a normal game.
        _tutorial = ShowTutorial;
        if (ShowTutorial)
        {
            enableSpawningIfNoMoves = false;
            enableSpawningOnTimer = false;

            tutorial.SetActive(true);

            ShowTutorial = false;
        }
        else
        {
            currentMaxTile = StartFromTile;

            // Pre-fills the board with 2, 3 or 4 rows for a starting tile below 10, from 10 to 14,
            // or 15 and up.
            var waveCount = 2;

            if (currentMaxTile >= 15)
                waveCount = 4;
            else if (currentMaxTile >= 10)
                waveCount = 3;

            for (var i = 0; i < waveCount; i++)
            {
                SpawnNewWave();
                // Shifts every listed tile up one unit after each wave so the next wave spawns
                // below it.
                MoveAllTilesUp();
            }

            // One random tile is set to currentMaxTile so the board shows the starting value.
            int index = Random.Range(0, TilesObjectsManager.instance.allTilesScripts.Length);
            TilesObjectsManager.instance.allTilesScripts[index].value = currentMaxTile;
        }

        UpdateTimeToSpawnNewWave();
    }

    /// <summary>
    /// Higher tiers spawn faster: 13 s below 10, 12 s from 10 to 14, 11 s from 15 up.
    /// </summary>
    void UpdateTimeToSpawnNewWave()
    {
        if (currentMaxTile >= 15)
            timeToSpawnNewWave = 11;
        else if (currentMaxTile >= 10)
            timeToSpawnNewWave = 12;
        else
            timeToSpawnNewWave = 13;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.frameCount % 30 == 0)
        {
        }

        // Back key pauses if the game is running (timeScale still 1), then sends the Android
        // activity to the background with moveTaskToBack.
        if (Input.GetKeyDown (KeyCode.Escape))
        {
            if (Time.timeScale > 0.5f)
                FindObjectOfType<GameUI>().ShowPause();
            
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject myActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            myActivity.Call<bool>("moveTaskToBack", true);
        }
    }

    public void FinishTutorial()
    {
        _tutorial = false;
    }

    /// <summary>
    /// Runs after all Update calls each frame; matches are handled before the spawn decision.
    /// </summary>
    public void LateUpdate()
    {
        CheckMatch();
        CheckSpawning();
    }

    private void CheckSpawning()
    {
        if (enableSpawning)
        {
            // A no-moves spawn takes precedence and restarts the timer; otherwise the timed path
            // runs, so with both enabled the timer only advances while some value repeats.
            if (enableSpawningIfNoMoves && !MoveExists())
            {
                waveTimer = 0;

                if (_tutorial)
                    Tutorial.instance.SpawnNewWave();

                SpawnNewWave();
            }
            else if (enableSpawningOnTimer)
            {
                // Debug mode runs the wave timer at a quarter of real speed.
                if (GameUI.DebugMode)
                    waveTimer += Time.deltaTime/4;
                else
                    waveTimer += Time.deltaTime;

                if (waveTimer >= timeToSpawnNewWave)
                {
                    // Subtracting keeps the overshoot: with 13 s and a timer of 13.02 the next
                    // wave counts from 0.02.
                    waveTimer -= timeToSpawnNewWave;

                    if (_tutorial)
                        Tutorial.instance.SpawnNewWave();
                    SpawnNewWave();
                }
            }
        }
    }

    /// <summary>
    /// Only checks whether any two tiles share a value, which is what a merge needs; an empty board
    /// returns false.
    /// </summary>
    bool MoveExists()
    {
        var seenValues = new HashSet<int>();

        foreach (var tileScript in TilesObjectsManager.instance.allTilesScripts)
        {
            var value = tileScript.value;
            if (seenValues.Contains(value))
                return true;
            else
                seenValues.Add(value);
        }

        return false;
    }

    void MoveAllTilesUp()
    {
        foreach (var tileObj in TilesObjectsManager.instance.allTilesObjects)
            tileObj.transform.Translate(0, 1, 0);
    }

    /// <summary>
    /// Two tiles, used for link candidates in SpawnNewWave and for found matches in CheckMatch.
    /// </summary>
    struct TilesPair
    {
        public GameObject tile1;
        public GameObject tile2;
    }

    /// <summary>
    /// Spawns seven tiles at x = 1..7, y = 0 and links up to count random pairs of unequal
    /// neighbours.
    /// </summary>
    void SpawnNewWave()
    {
        var count = 0;
        _lastRandomValues.Clear();

        // Links per wave: none below 10, 0-2 for 10-12, 0-3 for 13-15, 0-4 from 16, since
        // Random.Range's int upper bound is exclusive.
        if (currentMaxTile >= 10 && currentMaxTile <= 12)
            count = Random.Range(0, 3);
        else if (currentMaxTile >= 13 && currentMaxTile <= 15)
            count = Random.Range(0, 4);
        else if (currentMaxTile >= 16)
            count = Random.Range(0, 5);

        var pairs = new List<TilesPair>();
        GameObject lastTile = null;

        var bottomTiles = new List<GameObject>(8);

        // Tiles at y ≈ 1 form the row directly above the new one; each can pair with the new tile
        // under it.
        foreach (var tileObj in TilesObjectsManager.instance.allTilesObjects)
            if (Mathf.Abs(tileObj.transform.position.y - 1) < 0.01f)
                bottomTiles.Add(tileObj);

        for (var i = 0; i < 7; i++)
        {
            var spawnedTile = Instantiate(tilePrefab, new Vector3(i+1, 0), Quaternion.identity);
            spawnedTile.transform.SetParent(tilesRoot);

            // The value is picked before this tile's own value is set, then pushed to the front of
            // the recent list.
            var randomValue = GetRandomValue(i + 1);
            _lastRandomValues.Insert(0, randomValue);

            spawnedTile.GetComponent<TileScript>().value = randomValue;

            // Candidates are the tile to the left and the tile above.
            if (lastTile != null)
                pairs.Add(new TilesPair() { tile1 = spawnedTile, tile2 = lastTile });

            foreach (var bottomTile in bottomTiles)
            {
                if (Mathf.Approximately(bottomTile.transform.position.x, i+1))
                    pairs.Add(new TilesPair() { tile1 = spawnedTile, tile2 = bottomTile });
            }

            lastTile = spawnedTile;
        }

        //remove same pairs
        pairs.RemoveAll((pair) => pair.tile1.GetComponent<TileScript>().value == pair.tile2.GetComponent<TileScript>().value);

        var usedPairs = new List<TilesPair>();

        // count is capped before the link filter below, so the loop's empty check may end it
        // early.
        count = Mathf.Min(count, pairs.Count);

        // Below 15 a tile may carry only one link: pairs touching already linked tiles are dropped
        // here, and after each pick every other pair sharing either tile is dropped.
        if (currentMaxTile < 15)
            pairs.RemoveAll((p) => p.tile1.GetComponent<TileScript>().tilesLinked.Count > 0 ||
                                         p.tile2.GetComponent<TileScript>().tilesLinked.Count > 0);

        for (var i = 0; i < count; i++)
        {
            if (pairs.Count < 1)
                break;

            var randomPair = pairs[Random.Range(0, pairs.Count)];

            pairs.Remove(randomPair);

            usedPairs.Add(randomPair);

            MakeLink(randomPair.tile1, randomPair.tile2);

            if (currentMaxTile < 15)
                pairs.RemoveAll((p) => p.tile1 == randomPair.tile1 ||
                                       p.tile1 == randomPair.tile2 ||
                                       p.tile2 == randomPair.tile1 || 
                                       p.tile2 == randomPair.tile2);
        }
    }

    /// <summary>
    /// Links are mutual: each tile lists the other.
    /// </summary>
    private void MakeLink(GameObject tile1, GameObject tile2)
    {
        tile1.GetComponent<TileScript>().tilesLinked.Add(tile2);
        tile2.GetComponent<TileScript>().tilesLinked.Add(tile1);
    }

    /// <summary>
    /// Picks a value for the new tile in column x, avoiding the tile above it and, while more than
    /// two choices remain, the values already used in this wave, newest first.
    /// </summary>
    int GetRandomValue(float x)
    {
        var min = 1;
        var max = Mathf.Clamp(currentMaxTile - 2, 3, 18);

        // Enumerable.Range takes (start, count), so candidates are 1..max; with max =
        // currentMaxTile - 2 kept in 3..18, a currentMaxTile of 5 gives {1,2,3} and 12 gives
        // 1..10.
        var values = new HashSet<int>(Enumerable.Range(min, max));

        // Removes the value of any tile in this column below y = 1.01, so the new tile differs
        // from the one above it.
        foreach (var tileScript in TilesObjectsManager.instance.allTilesScripts)
            if (Mathf.Abs(tileScript.transform.position.x - x) < 0.1f)
                if (tileScript.transform.position.y < 1.01f)
                    values.Remove(tileScript.value);

        var n = _lastRandomValues.Count;

        // Example: {1,2,3} with recent [2, ...] drops 2 and stops at {1,3}, since the loop needs
        // more than two left.
        for (var i = 0; values.Count > 2 && i < n; i++)
        {
            if (_lastRandomValues.Count < 1)
                break;

            values.Remove(_lastRandomValues[i]);
        }

        // If every value was excluded, the fallback is 1.
        if (values.Count > 0)
        {
            int[] array = values.ToArray();

            return array[Random.Range(0, values.Count)];
        }
        else
            return 1;
    }

    /// <summary>
    /// Merges two equal tiles: updates score and best score, plays a sound, destroys both and
    /// spawns the value+1 tile (or, for 19, the 20 sprite) where they met.
    /// </summary>
    public void MatchTiles(GameObject tile1, GameObject tile2)
    {
        var val = tile1.GetComponent<TileScript>().value;

        Vector2 position;

        // The result appears at the tile that isn't falling, or halfway between them when both
        // are.
        if (!tile1.GetComponent<TileScript>().falling)
            position = tile1.transform.position;
        else if (!tile2.GetComponent<TileScript>().falling)
            position = tile2.transform.position;
        else
            position = (tile1.transform.position + tile2.transform.position)/2;

        var isLevelUp = false;
        // Merging two 19s makes a 20: no tile is left and the score rises by one each time, so it
        // can pass 20.
        if (val == 19)
        {
            currentMaxTile++;
            isLevelUp = true;
            UpdateTimeToSpawnNewWave();

            SoundManager.Instance.PlaySound("levelup_20_3");

            if (PlayerPrefs.GetInt("BestScore") < currentMaxTile)
                PlayerPrefs.SetInt("BestScore", currentMaxTile);
        }
        else if (currentMaxTile < val + 1)
        {
            // A new highest value becomes the score; reaching 10, 15 or 20 counts as a level-up
            // with its own sound.
            currentMaxTile = val + 1;

            if (currentMaxTile == 10 || currentMaxTile == 15 || currentMaxTile == 20)
                isLevelUp = true;

            if (currentMaxTile == 10)
                SoundManager.Instance.PlaySound("levelup_20_1");
            else if (currentMaxTile == 15)
                SoundManager.Instance.PlaySound("levelup_20_2");
            else if (currentMaxTile == 20)
                SoundManager.Instance.PlaySound("levelup_20_3");

            if (PlayerPrefs.GetInt("BestScore") < currentMaxTile)
                PlayerPrefs.SetInt("BestScore", currentMaxTile);
        }

        // Ordinary merges play a combo sound by tier: below 10, below 15, otherwise.
        if (!isLevelUp)
        {
            if (currentMaxTile < 10)
                SoundManager.Instance.PlaySound("combo_20_1");
            else if (currentMaxTile < 15)
                SoundManager.Instance.PlaySound("combo_20_2");
            else
                SoundManager.Instance.PlaySound("combo_20_3");
        }

        if (_tutorial)
            Tutorial.instance.MatchTiles();

        Destroy(tile1);
        Destroy(tile2);

        if (val >= 19)
        {
            var pos = (Vector3)position;
            var scorePos = FindObjectOfType<GameUI>().GetScorePosition();

            // Puts the sprite just in front of the score display, 0.1 closer in z.
            pos.z = scorePos.z - 0.1f;

            var sprite20 = Instantiate(sprite20Prefab, pos, Quaternion.identity);

            var oldScale = sprite20.transform.localScale;

            // Punches the scale for one second, then after a one-second delay flies to the score;
            // it is destroyed at two seconds.
            sprite20.transform.DOPunchScale(oldScale * 1.1f, 1, 2);
            sprite20.transform.DOMove(new Vector3(scorePos.x, scorePos.y, -1), 1).SetDelay(1);

            Destroy(sprite20, 2);
        }
        else
        {
            var tile = Instantiate(tilePrefab, position, Quaternion.identity);
            tile.GetComponent<TileScript>().value = val + 1;
            tile.transform.SetParent(tilesRoot);

            // A level-up makes the new tile's Sprite child pulse.
            if (isLevelUp)
            {
                var spriteScale = tile.transform.Find("Sprite").localScale;
                tile.transform.Find("Sprite").DOPunchScale(spriteScale * 1.1f, 1, 2);
            }
        }

        //spawn matchEffect
        var effect = Instantiate(matchEffectPrefab, new Vector3(position.x, position.y, -1), Quaternion.identity);
        // The effect lives for one second.
        Destroy(effect, 1);
    }

    /// <summary>
    /// Compares each tile pair once (j &lt; i); tiles within 0.3 in x and 0.1 in y with equal
    /// values form a match, and any tile above y = 8.7 ends the game.
    /// </summary>
    void CheckMatch()
    {
        var tileTransforms = new List<Transform>(TilesObjectsManager.instance.allTilesObjects.Length);

        foreach (var obj in TilesObjectsManager.instance.allTilesObjects)
            tileTransforms.Add(obj.transform);

        var tiles = tileTransforms.ToArray();

        var reachedTop = false;
        var pairs = new List<TilesPair>();

        for (var i = 0; i < tiles.Length; i++)
        {
            for (var j = 0; j < i; j++)
            {
                if (Mathf.Abs(tiles[i].position.x - tiles[j].position.x) < 0.3f)
                {
                    if (Mathf.Abs(tiles[i].position.y - tiles[j].position.y) < 0.1f &&
                        tiles[i].GetComponent<TileScript>().value ==
                        tiles[j].GetComponent<TileScript>().value)
                    {
                        pairs.Add(new TilesPair() {tile1 = tiles[i].gameObject, tile2 = tiles[j].gameObject});
                    }
                }
            }

            if (tiles[i].position.y > 8.7f)
            {
                reachedTop = true;
            }
        }

        // _finished keeps the lose panel from being shown again on later frames.
        if (!_finished && reachedTop)
        {
            _finished = true;
            FindObjectOfType<GameUI>().ShowLose();
        }

        // Matches are merged only after the scan, so the pass works over a fixed set of tiles.
        foreach (var pair in pairs)
        {
            MatchTiles(pair.tile1, pair.tile2);
        }
    }

    /// <summary>
    /// The score is currentMaxTile, the highest value reached.
    /// </summary>
    public int GetCurrentScore()
    {
        return currentMaxTile;
    }
}
