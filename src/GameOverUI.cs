/*
 * Game-over screen: on load it sets up the camera, sound and scrolling background, then writes the
 * static score and best values into the sprite text, showing "new best!" in place of "best" when
 * the static flag is set. Each fixed step scrolls the background left, Space or the play button
 * starts a new run, and Cancel returns to the title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverUI : MonoBehaviour {

	/// <summary>
	/// Static, so a value set before this scene loads survives the scene change; Start only reads
	/// it.
	/// </summary>
	public static HInt score = new HInt(0);
	public bool playing = false;
    public SpriteText text;
	public Button scoresButton;
    public BackgroundSquares backgroundSquares;
    public static bool newBest = false;

    public Camera cam;
    public const string LEADERBOARD_ID = "LEADERBOARD_ID_PLACEHOLDER";
    public static HInt bestScore = new HInt(0);
    public Sprite googleButtonUp;
    public Sprite googleButtonDown;

    void Awake()
    {
        CamCtrl.Init(cam);
        SoundManager.Init(gameObject);
        backgroundSquares.Init(Vector2.zero);
    }

    void Start () {
		playing = false;
        string s = "score\n";
        s += score.value + "\n\n";
        if (newBest)
        {
            s += "new best!\n";
        } else
        {
            s += "best\n";
        }
        s += bestScore.value;
        text.SetText(s);
    }

    void FixedUpdate()
    {
        Vector3 p = backgroundSquares.transform.localPosition;
        p += new Vector3(-0.25f, 0f);
        // The background wraps from -16 back to 16, so at 0.25 units per step one full cycle takes
        // 128 fixed steps.
        if (p.x <= -16f)
        {
            p.x = 16;
        }
        backgroundSquares.transform.localPosition = p;
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            PlayGame();
        }
        if (Input.GetAxis("Cancel") > 0f)
        {
            QuitToTitle();
        }
    }

    public void ButtonSound()
    {
        SoundManager.Play("button-down", 1f);
    }
    public void PlayGame()
    {
		// The flag keeps repeated Space presses or clicks from requesting the scene change more
		// than once.
		if (!playing)
		{
			playing = true;
            Transition.ToScene("Main");
		}
    }
    public void QuitToTitle()
    {
        Transition.ToScene("Title");
    }
    public void ShowScores()
    {
        return;
    }
    public void Share()
    {
        return;
    }
}
