/*
 * Runs the in-game menu: it keeps a static pointer to itself for other components, handles the
 * screenshot key and Cancel, and drives the settings, quit and toggle actions, whose button
 * sprites mirror the SoundManager and PlayerControl static flags.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Match3;

public class MainUI : MonoBehaviour {
    
    public static int screenshotCount = 0;
    
    public Level level;
    public Button sfxButton;
    public Button autoRunButton;
    public Button removeAdsButton;
    public Sprite sfxOnSprite;
    public Sprite sfxOffSprite;
    public Sprite autoRunOnSprite;
    public Sprite autoRunOffSprite;
    public static MainUI inst = null;

    void Awake()
    {
        // Set in Awake so other components, such as the settings button calling OpenSettings, can
        // reach this instance before any Start runs.
        MainUI.inst = this;
    }
    
    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.P))
        {
            // The post-increment gives each capture in a session its own name: screenshot0.png,
            // screenshot1.png and so on.
            ScreenCapture.CaptureScreenshot("screenshot" + screenshotCount++ + ".png");
        }
        if (Input.GetAxis("Cancel") > 0f)
        {
            // Cancel saves and quits only when no dialog is open and the level is not in the
            // cash-in state.
            if (!Dialog.open)
            {
                if (level.state != Level.State.CASH_IN)
                {
                    SaveAndQuit();
                }
            }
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
        autoRunButton.image.sprite = PlayerControl.autoRun ? autoRunOnSprite : autoRunOffSprite;
    }
    public void QuitToTitle()
    {
        // The confirm action resets the level state and clears the saved backup before going to
        // the title.
        Dialog.Show("ConfirmQuit", () =>
        {
            level.state = Level.State.IDLE;
            Level.ClearBackupPrefs();
            Transition.ToScene("Title");
        }, null, true);
        Dialog.dialog.Close();
    }
    public void SaveAndQuit()
    {
        // Unlike QuitToTitle, this keeps a backup by writing the current level to prefs before the
        // scene change.
        level.BackupToPrefs();
        Transition.ToScene("Title");
    }
    public void MoreGames()
    {
        Application.OpenURL("https://games.example");
    }
    public void ToggleSfx()
    {
        SoundManager.ToggleSfxOn();
        sfxButton.image.sprite = SoundManager.sfxOn ? sfxOnSprite : sfxOffSprite;
    }
    public void ToggleAutoRun()
    {
        PlayerControl.ToggleAutoRun();
        autoRunButton.image.sprite = PlayerControl.autoRun ? autoRunOnSprite : autoRunOffSprite;
    }
    public void RemoveAds()
    {
    }
}
