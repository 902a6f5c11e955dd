/*
 * Title screen. Awake sets up the camera, resources, best score, background, dialog, sound and the
 * desktop menu. It restores the toggle texts from SoundManager and the autoRun pref, and greys out
 * continue when no saved board loads. FixedUpdate scrolls the background right, and Escape quits
 * when no dialog is open. ContinueGame and NewGame load the main scene; NewGame asks for
 * confirmation first when a save exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Match3;

public class TitleUI : MonoBehaviour {

	public bool playing = false;
	public Camera cam;
    public BackgroundSquares backgroundSquares;
    public Dialog dialog;
    public Button sfxButton;
    public Button removeAdsButton;
    public Button restorePurchasesButton;
    public Button loginButton;
    public Button playButton;
    public Text bestScore;
    public Sprite sfxOnSprite;
    public Sprite sfxOffSprite;
    public Sprite continueSprite;
    public Sprite continueDownSprite;

    [Header("desktop")]
	public MenuSlot menuSlot;

	static System.Action bw = null;

    void Awake()
    {
        CamCtrl.Init(cam);
        Lib.LoadResources();
        // A best of zero or less hides the label; otherwise "D5" pads it, so 42 shows as "best
        // 00042".
        int best = PlayerPrefs.GetInt("best", 0);
        if (best <= 0)
        {
            bestScore.text = string.Empty;
        } else
        {
            bestScore.text = "best " + best.ToString("D5");
        }
        backgroundSquares.Init(Vector2.zero);
        dialog.Init();
        SoundManager.Init(gameObject);
        // Setup must come before the toggle and disable calls because it builds the disabled list
        // they use.
        menuSlot.Setup();
        menuSlot.SetToggleText("sound ", SoundManager.sfxOn);
        // The pref stores 1 for on; any other value, including the default 0, means off.
        PlayerControl.autoRun = PlayerPrefs.GetInt("autoRun", 0) == 1;
        menuSlot.SetToggleText("auto run ", PlayerControl.autoRun);
        if (BoardData.LoadFromPrefs() == null) {
            menuSlot.DisableText("continue", Color.gray);
        }
    }

    void Start () {
        playing = false;
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			if (!Dialog.open)
			{
				Application.Quit();
			}
        }
    }

    void FixedUpdate()
    {
        Vector3 p = backgroundSquares.transform.localPosition;
        p += new Vector3(0.5f, 0f);
        // The background wraps from 16 back to -16, so at 0.5 units per step one cycle takes 64
        // fixed steps.
        if (p.x >= 16f)
        {
            p.x = -16;
        }
        backgroundSquares.transform.localPosition = p;
    }

    public void ContinueGame()
    {
		// The flag blocks repeated scene loads from extra presses.
		if (!playing)
		{
			playing = true;
            Transition.ToScene("Main");
		}
    }
    public void NewGame()
    {
        // The backup is cleared inside the action, so it is removed only when the new game
        // actually starts.
        System.Action startNewGame = () =>
        {
            Level.ClearBackupPrefs();
            Transition.ToScene("Main");
        };
        if (BoardData.LoadFromPrefs() != null)
        {
            // When a save exists, the start waits for the confirm dialog; otherwise it runs at
            // once.
            Dialog.Show("ConfirmNewGame", startNewGame, null, true);
        }
        else
        {
            startNewGame();
        }
    }
    public void ButtonSound()
    {
        SoundManager.Play("button-down", 1f);
    }
    public void OpenSettings()
    {
		Dialog.Show("Settings");
		sfxButton.image.sprite = SoundManager.sfxOn ? sfxOnSprite : sfxOffSprite;
    }
    public void ToggleSfx()
    {
        SoundManager.ToggleSfxOn();
		menuSlot.SetToggleText("sound ", SoundManager.sfxOn);
    }
	public void ToggleAutoRun()
	{
		PlayerControl.ToggleAutoRun();
		menuSlot.SetToggleText("auto run ", PlayerControl.autoRun);
	}
    public void RemoveAds()
    {
    }
    public void MoreGames()
    {
        return;
    }
    public void ShowScores()
    {
        return;
    }
    public void ShowCheevos()
    {
        return;
    }
    public void RestorePurchases()
    {
        return;
    }
}
