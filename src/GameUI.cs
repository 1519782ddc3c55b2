/*
 * Drives the in-game HUD and overlays. Each frame it refreshes the wave bar and the current and
 * best scores from GameController and PlayerPrefs, and opens the pause panel and purchase box when
 * PurchaseManager's isTimingOutInGame is true. Pause and lose panels stay active but hidden
 * through their CanvasGroups and are faded with DOTween on unscaled time, since pausing sets
 * timeScale to 0. Button handlers toggle sound and debug mode, leave or restart the scene, and run
 * the SMS purchase flow through PlugInCaller, showing a success or failure panel.
 */
using Assets.Scripts.TortaRa;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    public GameObject purchasePanel;
    
    public GameObject successPanel;
    public GameObject failedPanel;



    public GameObject menuPanel;
    public GameObject pausePanel;
    public GameObject losePanel;
    /// <summary>
    /// Guards Update so the timeout pause and purchase box open once, until HidePause clears it.
    /// </summary>
    private bool isPauseShowed;

    public Sprite soundOffSprite;

    [Header("Debug")]
    public GameObject DebugButton;

    private Image _waveBar;
    private ScoreImage _currentScore;
    private ScoreImage _bestScore;

    /// <summary>
    /// Static so it survives scene reloads; GameController runs the wave timer at quarter speed
    /// while it is set.
    /// </summary>
    public static bool DebugMode;

    public void Awake()
    {
        _waveBar = menuPanel.transform.Find("TimeBar/Back/Bar").GetComponent<Image>();
        _currentScore = menuPanel.transform.Find("Score/ScoreValue").GetComponent<ScoreImage>();
        _bestScore = menuPanel.transform.Find("BestScore/ScoreValue").GetComponent<ScoreImage>();

        // Keeping the panels active but transparent and click-through lets DOFade reveal them
        // later without SetActive.
        pausePanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
        pausePanel.GetComponent<CanvasGroup>().alpha = 0;
        pausePanel.SetActive(true);

        losePanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
        losePanel.GetComponent<CanvasGroup>().alpha = 0;
        losePanel.SetActive(true);

        if (SoundManager.Instance.GetSoundMuted())
            pausePanel.transform.Find("SoundButton").GetComponent<Image>().overrideSprite = soundOffSprite;

        DebugButton.GetComponent<Image>().color = DebugMode ? Color.green : Color.white;
    }

    void Update()
    {
        if (Singleton<PurchaseManager>.Instance.isTimingOutInGame() && !isPauseShowed)
        {
            ShowPause();
            showPurchaseBox();
        }
            

        UpdateSpawnTimer();
        UpdateScores();
    }

    private void UpdateScores()
    {
        _currentScore.SetScore(GameController.instance.GetCurrentScore());

        _bestScore.SetScore(PlayerPrefs.GetInt("BestScore"));
    }

    private void UpdateSpawnTimer()
    {
        var fill = 1f;

        if (GameController.instance.enableSpawning)
        {
            // Fill is the share of the interval left: a 13 s interval with 3.25 s elapsed gives
            // 0.75; the clamp keeps it in 0..1, and the bar stays full when spawning is off.
            fill = (GameController.instance.timeToSpawnNewWave - GameController.instance.waveTimer) /
                          GameController.instance.timeToSpawnNewWave;

            fill = Mathf.Clamp(fill, 0, 1);
        }

        _waveBar.fillAmount = fill;
    }

    public void ShowPause()
    {
        isPauseShowed = true;
        Singleton<PurchaseManager>.Instance.StopPauseGame();
        SoundManager.Instance.PlaySound("pop");
        Time.timeScale = 0;
        pausePanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
        // With timeScale at 0, SetUpdate(true) makes the fade run on unscaled time.
        pausePanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetUpdate(true);
    }

    public void HidePause()
    {
        isPauseShowed = false;
        Singleton<PurchaseManager>.Instance.ContinueGame();
        SoundManager.Instance.PlaySound("pop");
        Time.timeScale = 1;
        pausePanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
        pausePanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetUpdate(true);
    }

    public void ShowLose()
    {
        Singleton<PurchaseManager>.Instance.StopPauseGame();
        // Freezes the game; ExitClicked and RestartClicked restore timeScale when leaving.
        Time.timeScale = 0;
        losePanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
        losePanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetUpdate(true);

        SoundManager.Instance.PlaySound("gameover");
    }

    public void SoundClicked()
    {
        SoundManager.Instance.PlaySound("pop");

        var muted = !SoundManager.Instance.GetSoundMuted();

        SoundManager.Instance.SetSoundMuted(muted);

        // A null overrideSprite shows the button's normal sprite again.
        pausePanel.transform.Find("SoundButton").GetComponent<Image>().overrideSprite = muted ? soundOffSprite : null;
    }

    public void ExitClicked()
    {
        SoundManager.Instance.PlaySound("pop");
        // timeScale persists across scene loads, so it is reset before loading.
        Time.timeScale = 1;
        Application.LoadLevel(0);
    }

    public void RestartClicked()
    {
        // With access the current scene reloads for a new round; otherwise the player goes back to
        // scene 0.
        if (Singleton<PurchaseManager>.Instance.isHaveAccessToGame())
        {
            Singleton<PurchaseManager>.Instance.StartGame();
            SoundManager.Instance.PlaySound("pop");
            Time.timeScale = 1;
            Application.LoadLevel(Application.loadedLevel);

        }
        else
        {
            SoundManager.Instance.PlaySound("pop");
            Time.timeScale = 1;
            Application.LoadLevel(0);
        }

    }

    public Vector3 GetScorePosition()
    {
        // GameController flies the 20 sprite toward this point.
        return _currentScore.transform.position;
    }

    public void DebugModeClicked()
    {
        DebugMode = !DebugMode;
        DebugButton.GetComponent<Image>().color = DebugMode ? Color.green : Color.white;
    }

    public void showPurchaseBox()
    {
        purchasePanel.SetActive(true);
        purchasePanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetUpdate(true);
        PlugInCaller pic = new PlugInCaller();
        pic.logEvent("Show_purchase_box");
    }

    public void SendSMSButtonClicked()
    {
        PlugInCaller pic = new PlugInCaller();
        // Any positive result counts as success; either way the purchase box is closed afterwards.
        int result = pic.sendSMS();
        if (result > 0)
        {
            
            Singleton<PurchaseManager>.Instance.purchaseGame();
            successPanel.SetActive(true);
            successPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetUpdate(true);
        }
        else
        {
            failedPanel.SetActive(true);
            failedPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetUpdate(true);
        }
        CancelButtonClicked();
    }

    public void CancelSuccessButtonClick()
    {
        successPanel.SetActive(false);
        successPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetUpdate(true);
        // Closing the success panel also unpauses the game.
        HidePause();
        PlugInCaller pic = new PlugInCaller();
        pic.logEvent("Start_game");
    }

    public void CancelFailedButtonClicked()
    {
        failedPanel.SetActive(false);
        failedPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetUpdate(true);
    }

    public void CancelButtonClicked()
    {
        purchasePanel.SetActive(false);
        purchasePanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetUpdate(true);
    
    }
}
