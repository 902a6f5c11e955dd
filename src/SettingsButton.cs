/*
 * Corner settings button that fades out while the mouse is held, animation groups are running or a
 * dialog is open, then fades back in after a delay of count fixed steps. Start places it at the
 * top-right corner, records the image colour as the visible target and starts it fully
 * transparent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour {
	public Image image;
    public Button button;
	public enum State {HIDE, SHOW};
	public State state;
    private int delay = 300;
	public int count;
	public int fadeSteps;
    private Color color;
    private float fadeSpeed;
    public void OnClick() {
        MainUI.inst.OpenSettings();
    }
	// Use this for initialization
	void Start () {
        RectTransform r = image.rectTransform;
        transform.localPosition = new Vector3(CamCtrl.HALF_WIDTH - (r.sizeDelta.x * 0.5f + 1f), CamCtrl.HALF_HEIGHT - (r.sizeDelta.y * 0.5f + 2f));
		visible = color = image.color;
		// Alpha moves by the visible alpha divided by fadeSteps each step, so a full fade takes
		// fadeSteps steps; alpha 1 with 20 steps gives 0.05 per step.
		fadeSpeed = color.a / fadeSteps;
		color.a = 0f;
		image.color = color;
		state = State.SHOW;
		// The inspector count becomes the delay, and Update resets count to it on every frame a
		// hide condition holds.
		delay = count;
	}
    private Color visible;
    // Update is called once per frame
    void Update () {
		if (Input.GetMouseButton(0) || Gfx.level.animManager.groups.Count != 0 || Dialog.open)
		{
			state = State.HIDE;
			count = delay;
		}
	}

	void FixedUpdate()
	{
		switch (state)
		{
			case State.SHOW:
				if (color.a < visible.a)
				{
					color.a += fadeSpeed;
					if (color.a > visible.a)
					{
						color.a = visible.a;
					}
					image.color = color;
				}
				break;
			case State.HIDE:
				if (color.a > 0f)
				{
					color.a -= fadeSpeed;
					if (color.a < 0f)
					{
						color.a = 0f;
					}
					image.color = color;
				} else
				{
					// The countdown runs only once the button is fully transparent; when it
					// reaches zero the button shows again.
					if (count > 0)
					{
						count--;
						if (count==0)
						{
							state = State.SHOW;
						}
					}
				}
				break;
		}
	}
}
