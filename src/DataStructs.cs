/*
 * Provides small shared runtime helpers for the Unity game: a singleton screen transition that
 * wipes the screen before a scene load or a callback, a masked integer holder, point filtering for
 * fonts, a timed self-destroy, a static xorshift number generator, and an on-screen number
 * stepper. The transition is a state machine moved forward partly by FixedUpdate and partly by
 * animation events that TransitionListener forwards. XorRandom keeps one static state that every
 * caller advances, so the call order decides which numbers each caller gets. ValueStepper loads
 * its sprite tables lazily on first draw and redraws its digits on every change.
 */
using UnityEngine;
using Match3;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#region custom transition animations
/// <summary>
/// Moves IDLE to IN on a request, IN to MID when the in-animation's event fires, MID to OUT in
/// FixedUpdate once the work is done, and OUT to IDLE when the out-animation's event fires.
/// </summary>
public class Transition : MonoBehaviour
{
	public enum State { IDLE, IN, MID, OUT }
	/// <summary>
	/// Set by the first Transition to run Start; any later copy destroys itself, so the instance
	/// survives scene loads.
	/// </summary>
	public static Transition inst;
	public State state = State.IDLE;

	public UnityEngine.UI.Image cover;
	public Animator maskAnim;
	public UnityEngine.UI.Image mask;

	public Rect bounds;
	public float width, height;

	//--

	public int count;
	/// <summary>
	/// Only one of sceneName and callback is used per request; OnInComplete checks sceneName first.
	/// </summary>
	string sceneName;
	AsyncOperation loading;
	System.Action callback;

	//--

	public static void ToScene(string name, int count = 0)
	{
		// With no instance the scene loads at once, with no animation.
		if (inst != null)
		{
			inst.gameObject.SetActive(true);
			inst.GotoScene(name, count);
		}
		else UnityEngine.SceneManagement.SceneManager.LoadScene(name);
	}

	/// <summary>
	/// With no instance the callback runs at once, with no animation.
	/// </summary>
	public static void ToCallback(System.Action callback, int count = 0)
	{
		if (inst != null)
		{
			inst.gameObject.SetActive(true);
			inst.GotoCallback(callback, count);
		}
		else callback();
	}

	public void GotoScene(string name, int count)
	{
		// A request made while a transition is running is dropped, not queued.
		if (state == State.IDLE)
		{
			sceneName = name;
			this.count = count;
			state = State.IN;
			// A positive count delays the wipe: "hide" plays first and FixedUpdate starts
			// "transition-in" after count fixed steps.
			if (count <= 0)
				maskAnim.Play("transition-in");
			else
				maskAnim.Play("hide");
		}
	}

	public void GotoCallback(System.Action callback, int count)
	{
		if (state == State.IDLE)
		{
			this.callback = callback;
			this.count = count;
			state = State.IN;
			if (count <= 0)
				maskAnim.Play("transition-in");
			else
				maskAnim.Play("hide");
		}
	}

	void Start()
	{
		if (inst == null)
		{
			inst = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
			return;
		}
		// The cover is 32 units larger than the camera area in each axis, and FixedUpdate keeps
		// its x offset between -16 and 15.
		width = CamCtrl.WIDTH + 32;
		height = CamCtrl.HEIGHT + 32;
		var size = new Vector2(width, height);
		cover.rectTransform.sizeDelta = size;
		mask.rectTransform.sizeDelta = size;
		gameObject.SetActive(false);
	}

	void FixedUpdate()
	{
		//scroll bg
		if (state != State.IDLE)
		{
			var pos = cover.transform.localPosition;
			pos += new Vector3(1, 0);
			if (pos.x >= 16)
				pos.x = -16;
			cover.transform.localPosition = pos;
		}
		switch (state)
		{
			case State.IN:
				{
					// With count 3, the steps leave 2, 1, then 0, and only that third step plays
					// "transition-in".
					if (count > 0)
					{
						count--;
						if (count == 0)
							maskAnim.Play("transition-in");
						break;
					}
				}
				break;
			case State.MID:
				{
					// A callback has already run in OnInComplete, so it only waits a step; a scene
					// waits until its load is done and it is the active one, even when it was
					// active already. Both are cleared so the next request starts clean.
					if ((sceneName != null && loading.isDone && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == sceneName)
						|| callback != null)
					{
						state = State.OUT;
						maskAnim.Play("transition-out");
						sceneName = null;
						callback = null;
					}
				}
				break;
			case State.OUT: break;
		}
	}

	/// <summary>
	/// Called at the end of "transition-in"; a scene starts loading here, while a callback runs at
	/// once and lets FixedUpdate move on to OUT on its next step.
	/// </summary>
	public void OnInComplete() //animation event listener
	{
		state = State.MID;
		if (sceneName != null)
			StartCoroutine(LoadLevel());
		else if (callback != null)
			callback();
	}

	/// <summary>
	/// Called at the end of "transition-out"; deactivating here stops FixedUpdate until the next
	/// request activates the object again.
	/// </summary>
	public void OnOutComplete() //animation event listener
	{
		state = State.IDLE;
		gameObject.SetActive(false);
	}

	IEnumerator LoadLevel()
	{
		// StartCoroutine runs up to the first yield at once, so loading is already set when
		// FixedUpdate next reads it in MID.
		loading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		yield return loading;
	}
}

/// <summary>
/// Animation events call methods on the Animator's own object, so this component receives them
/// there and passes them to the Transition.
/// </summary>
public class TransitionListener : MonoBehaviour
{
	public Transition transition;

	public void OnInComplete() //animation event listener
	{
		transition.OnInComplete();
	}

	public void OnOutComplete() //animation event listener
	{
		transition.OnOutComplete();
	}
}

/// <summary>
/// Keeps the number only as value XOR a random mask, so the raw int is never held in memory as it
/// is.
/// </summary>
[System.Serializable]
public class HInt
{
	private int r; //random mask
	private int v; //hexed value

	public HInt(int n = 0) { value = n; } //constructor
	/// <summary>
	/// Every write draws a new mask from the shared rng; reading XORs with the same mask again,
	/// which gives back the written number.
	/// </summary>
	public int value { get { return v ^ r; } set { v = value ^ (r = rng.Next()); } }
	public static System.Random rng = new System.Random();
}

public class UnityHatesCrispFonts : MonoBehaviour
{
	public List<Font> targets;

	/// <summary>
	/// Sets point filtering on each listed font's texture so the glyphs stay sharp when scaled.
	/// </summary>
	void Start()
	{
		//set the texture as whole
		targets.ForEach(f => f.material.mainTexture.filterMode = FilterMode.Point);
	}
}
#endregion

public class WaitDestroyObj : MonoBehaviour
{
	[HideInInspector]
	public int count = 0;

	private void Start()
	{
	}

	private void FixedUpdate()
	{
		// Counts down once per fixed step: SetDelay(3) destroys the object on the third step, and
		// a count of 0 or less destroys it on the first.
		if (--count <= 0)
			Destroy(gameObject);
	}

	public void SetDelay(int delay)
	{
		count = delay;
	}
}

#region custom deterministic pseudo-RNG
/// <summary>
/// Each call advances the one static state with shifts of 21, 3 and 4, so the same seed and the
/// same call order give the same numbers.
/// </summary>
public class XorRandom
{
	public static uint r; //current number
	public static uint seed;
	public const double MAX_RATIO = 0.00000000023283064370807974; //1 / (2^32 - 1)

	/// <summary>
	/// A seed of 0 is replaced with one taken from the clock; the seed actually used is kept in
	/// seed so the run can be repeated.
	/// </summary>
	public static void Init(uint _seed = 0)
	{
		if (_seed != 0) //0 means generate a seed
			r = _seed;
		else
			r = SeedFromDate();
		seed = r;
	}

	public static uint SeedFromDate()
	{
		// Keeps only the low 32 bits of the tick count.
		var t = (uint)System.DateTime.UtcNow.Ticks;

		if (t == 0)
			t = (uint)(new System.Random().NextDouble() / MAX_RATIO); //not really useful since this is easy to predict...

		return t;
	}

	public static float GetFloat(float n = 1)
	{
		//xorshift
		r ^= r << 21;
		r ^= r >> 3;
		r ^= r << 4;

		//move to [0,1)
		return (float)(r * MAX_RATIO * n);
	}

	public static float GetFloat(float min, float max)
	{
		//xorshift
		r ^= r << 21;
		r ^= r >> 3;
		r ^= r << 4;

		//move to [min,max)
		return min + (float)(r * MAX_RATIO * (max - min));
	}

	/// <summary>
	/// r times MAX_RATIO falls in [0,1]; for example r = 2^31 gives about 0.5, so GetInt(10)
	/// returns 5.
	/// </summary>
	public static int GetInt(int n) //[0,n) integers
	{
		//xorshift
		r ^= r << 21;
		r ^= r >> 3;
		r ^= r << 4;

		//move to [0,1)
		return (int)(r * MAX_RATIO * n);
	}

	public static bool CoinFlip() //[0,1] 50/50
	{
		//here we use the upper bits, which are usually of better quality.

		//xorshift
		r ^= r << 21;
		r ^= r >> 3;
		r ^= r << 4;

		//move to [0,1)
		return r * MAX_RATIO < 0.5;
	}

	public static void Step(int n = 1) //step random number
	{
		//xorshift
		while (n-- > 0)
		{
			r ^= r << 21;
			r ^= r >> 3;
			r ^= r << 4;
		}
	}

	public static Vector3 Displace(Vector3 v, float dist)
	{
		// Adds an offset in [-dist, dist) to x and y; z is left unchanged.
		v.x += -dist + GetFloat(dist * 2);
		v.y += -dist + GetFloat(dist * 2);
		return v;
	}

	//--

	public static T Pick<T>(T[] list) //pick random from list
	{
		return list[GetInt(list.Length)];
	}

	public static T Pick<T>(List<T> list)
	{
		return list[GetInt(list.Count)];
	}

	/// <summary>
	/// Removes the chosen item from the list, so repeated calls never return the same entry twice.
	/// </summary>
	public static T Pluck<T>(List<T> list)
	{
		int idx = GetInt(list.Count);
		var item = list[idx];
		list.RemoveAt(idx);
		return item;
	}

	//--

	public int GetWeightedRandomIndex(float[] arrayWeights)
	{
		//concept is, you generate a random number from 0 to total sum of weights, and go through the list subtracting weights till you reach the picked number.
		float sum = 0;
		for (int i = 0; i < arrayWeights.Length; i++)
			sum += arrayWeights[i];
		float r = XorRandom.GetFloat(sum);

		sum = 0;
		// With weights {1, 3}, sum 4 and a draw of 2.5: index 0 covers (0,1] and fails, index 1
		// covers (1,4] and is returned.
		for (int i = 0; i < arrayWeights.Length; i++)
		{
			if (r > sum && r <= sum + arrayWeights[i])
				return i;
			sum += arrayWeights[i];
		}

		//oh no
		return arrayWeights.Length - 1;
	}
}
#endregion

/// <summary>
/// Shows an integer as sprite digits next to a label image, clamping steps to min and max and
/// reporting each change through onChange with its labelKey.
/// </summary>
public class ValueStepper : MonoBehaviour
{
	public delegate void OnChange(string labelKey);

	//--

	public static bool initialised = false;
	public static Dictionary<char, Sprite> numbers;
	public static Dictionary<string, Sprite> labels;

	public UnityEngine.UI.Image label;
	[HideInInspector]
	public string labelKey;

	public UnityEngine.UI.Button stepDown;
	public UnityEngine.UI.Button stepUp;

	public int value;
	public int step;

	public int min;
	public int max;

	//--

	public bool editorRefresh;
	[HideInInspector]
	public List<UnityEngine.UI.Image> digits;

	public OnChange onChange;

	//--

	public void Init(string labelKey, int value, int step, int min = 0, int max = int.MaxValue, OnChange onChange = null)
	{
		this.labelKey = labelKey;
		// labels is filled by InitNumbers, so it must already be loaded and must contain labelKey
		// here.
		this.label.sprite = labels[labelKey];
		this.value = value;
		this.step = step;
		this.min = min;
		this.max = max;
		this.onChange = onChange;
		SetValue(value);
	}

	public void SetValue(int n)
	{
		value = n;
		UpdateValue();
		if (this.onChange != null) this.onChange(labelKey);
	}

	public void StepUp()
	{
		// Clamps to max after stepping, so a step of 5 from 8 with max 10 stops at 10.
		value += step;
		if (value > max) value = max;
		UpdateValue();

		if (this.onChange != null) this.onChange(labelKey);
	}

	public void StepDown()
	{
		value -= step;
		if (value < min) value = min;
		UpdateValue();

		if (this.onChange != null) this.onChange(labelKey);
	}

	public void DestroyImages()
	{
		var list = new List<GameObject>();
		// Only children named "digit", the ones UpdateValue creates, are removed, leaving the
		// label and the buttons in place.
		foreach (Transform child in transform)
		{
			if (child.gameObject.name == "digit") list.Add(child.gameObject);
		}
		list.ForEach(child => DestroyImmediate(child));
	}

	private void OnDestroy()
	{
		DestroyImages(); //cleanup
		var list = new List<GameObject>();
		foreach (Transform child in transform)
		{
			list.Add(child.gameObject);
		}
		list.ForEach(child => DestroyImmediate(child));
	}

	//--

	public static void InitNumbers()
	{
		// Digits and labels are taken from fixed indices in the sliced sheets, so the slice order
		// of those textures must stay unchanged.
		var sprites = Resources.LoadAll<Sprite>("Textures/font-small-chunk-8x8");

		numbers = new Dictionary<char, Sprite>();
		numbers.Add('0', sprites[28]);
		numbers.Add('1', sprites[29]);
		numbers.Add('2', sprites[30]);
		numbers.Add('3', sprites[31]);
		numbers.Add('4', sprites[32]);
		numbers.Add('5', sprites[33]);
		numbers.Add('6', sprites[34]);
		numbers.Add('7', sprites[35]);
		numbers.Add('8', sprites[36]);
		numbers.Add('9', sprites[37]);

		sprites = Resources.LoadAll<Sprite>("Textures/objectives");

		labels = new Dictionary<string, Sprite>();
		labels.Add(BoardData.Objective.SCORE.ToString(), sprites[0]);
		labels.Add(BoardData.Objective.GEMS.ToString(), sprites[1]);
		labels.Add(BoardData.Objective.MARKERS.ToString(), sprites[2]);
		labels.Add(BoardData.Objective.ARMOUR.ToString(), sprites[3]);
		labels.Add(BoardData.Objective.LOCK_TILES.ToString(), sprites[4]);
		labels.Add(BoardData.Objective.TIME_ENERGY.ToString(), sprites[5]);
		labels.Add(BoardData.Objective.POKER.ToString(), sprites[6]);
		labels.Add(BoardData.Objective.POKER_RANK.ToString(), sprites[7]);
		labels.Add(BoardData.Objective.FREE_PLAY.ToString(), sprites[8]);
		labels.Add(BoardData.Objective.SKULLS.ToString(), sprites[9]);
		labels.Add(BoardData.Objective.NO_SPAWN.ToString(), sprites[10]);
		labels.Add(BoardData.Objective.HANGING.ToString(), sprites[11]);
		labels.Add("width", sprites[12]);
		labels.Add("height", sprites[13]); //hack
		labels.Add("fuckYou", sprites[14]); //hack
		labels.Add("target", sprites[15]); //hack
		labels.Add("energy", sprites[16]); //hack

		initialised = true;
	}

	public void UpdateValue()
	{
		// numbers holds only '0' to '9', so value must not be negative when it is drawn.
		if (!initialised) InitNumbers();

		DestroyImages();
		digits = new List<UnityEngine.UI.Image>();

		//set child images
		var str = value.ToString();

		UnityEngine.UI.Image digit;
		GameObject go;
		var pos = new Vector3(4, 0, -0.01f);
		RectTransform rt;

		// Value 42 gives two "digit" children, 8 by 8 each, at x 4 and 12.
		for (int i = 0; i < str.Length; i++)
		{
			go = new GameObject("digit");
			digit = go.AddComponent<UnityEngine.UI.Image>();
			go.transform.parent = transform;
			rt = go.GetComponent<RectTransform>();
			digit.sprite = numbers[str[i]];
			rt.sizeDelta = new Vector2(8, 8);
			go.transform.localPosition = pos;
			pos.x += 8;
		}
	}
}
