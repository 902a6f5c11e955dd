/*
 * Score box and card hand for one player. Init restores the saved cash and hand from PlayerPrefs.
 * FixedUpdate then counts in flying collects and cards as their bezier animations finish: each
 * finished collect adds one to the score, and each finished card is added to the hand by its
 * object name. CurrentScore and SaveScore include collects still in flight. CanSave is false while
 * any card is still flying, since cards join the hand only when they finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Match3;

public class ScorePanel : MonoBehaviour {

	public SpriteText text;
	public GameObject box;
	public GameObject hand;

	public const int DIGITS = 5;
	public const int BOX_DELAY = 32;

	[HideInInspector]
	public HInt score;
	[HideInInspector]
	public HInt best;
	[HideInInspector]
	public bool newBest = false;
	[HideInInspector]
	public Level level;
	[HideInInspector]
	public HandGfx handGfx;
	[HideInInspector]
	public Match3.BoardData.Objective objective;
	[HideInInspector]
	public PlayerControl owner;
	[HideInInspector]
	public List<BezierGfx> collects;
	[HideInInspector]
	public List<BezierGfx> cards;
	[HideInInspector]
	public Vector3 collectDest;
	[HideInInspector]
	public int cardIndex = 0;

	public const int CARD_TOTAL = 5;

	public void Init(Level _level)
	{
		level = _level;
		collects = new List<BezierGfx>();
		cards = new List<BezierGfx>();

		objective = level.board.data.objective;

		// Collects fly to this world target, the box offset plus the panel position.
		collectDest = box.transform.localPosition;
		collectDest += transform.position;

		HandLib hl = hand.GetComponent<HandLib>();
		handGfx = new HandGfx(hand, hl.cards, hl.rank);

		// Reset needs handGfx, so it comes after handGfx is built; SetScore then replaces the zero
		// with the saved cash.
		Reset();
		SetScore(PlayerPrefs.GetInt("cash", 0));
		string s = PlayerPrefs.GetString("rank", string.Empty);
		
		if (s != string.Empty)
		{
			// The saved hand is loaded only when the JSON parses with an ids array; otherwise the
			// hand stays empty and cardIndex stays 0.
			HandGfx.Data data = JsonUtility.FromJson<HandGfx.Data>(s);
			if (data != null && data.ids != null)
			{
				handGfx.LoadData(data);
				cardIndex = handGfx.cardIndex;
			}
		}
	}
	
	void FixedUpdate () {
		if (level != null)
		{
			bool changed = false;
			// update the score
			for (int n=collects.Count-1;n>-1;n--)
			{
				BezierGfx b = collects[n];
				if (!b.active)
				{
					collects.Remove(b);
					score.value++;
					changed = true;
				}
				else if (b.endCount == (BOX_DELAY-1))
				{
					Animator a = b.gameObject.GetComponent<Animator>();
					a.SetTrigger("box");
				}
			}
			// The text and sound update once per step, however many collects finished in it.
			if (changed)
			{
				SetScoreText(score.value);
				SoundManager.PlaySfx("box-score", 0.08f);
			}
			for (int n=cards.Count-1;n>-1;n--)
			{
        		BezierGfx b = cards[n];
        		if (!b.active)
        		{
					cards.Remove(b);
					handGfx.AddCard(Coin.stringToId[b.gameObject.name], owner);
				}
			}
		}
	}

	public void Reset()
	{
		score = new HInt(0);
		best = new HInt(PlayerPrefs.GetInt("best", 0));
		SetScoreText(0);
		cardIndex = 0;
		handGfx.HideCards();
	}

	public void SetScore(int n)
	{
		score.value = n;
		SetScoreText(n);
	}

	public void SetScoreText(int n)
	{
		// Zero-pads to DIGITS, so 42 becomes "00042"; longer numbers are left as they are.
		string s = string.Empty+n;
		while (s.Length < DIGITS)
		{
			s = "0"+s;
		}
		text.text = s;
		text.UpdateText();
	}

	public void SetPlayer(PlayerControl owner)
	{
		this.owner = handGfx.owner = owner;
	}

	public void SetVisible(bool value)
	{
		SpriteRenderer sr = box.GetComponent<SpriteRenderer>();
		sr.enabled = value;
		text.SetVisible(value);
	}

	public Vector3 NextCardPos()
	{
		Vector3 v = transform.position;
		// Returns the world position of the current card slot and advances cardIndex, wrapping
		// after CARD_TOTAL (5) slots.
		v += handGfx.gameObject.transform.localPosition + handGfx.cards[cardIndex].transform.localPosition;
		cardIndex++;
		if (cardIndex >= CARD_TOTAL)
		{
			cardIndex = 0;
		}
		return v;
	}

	public int CurrentScore()
	{
		// Besides returning the score, this records and saves a new best when the counted score
		// beats it.
		newBest = false;
		if (score.value > best.value)
		{
			best = score;
			newBest = true;
			PlayerPrefs.SetInt("best", score.value);
			PlayerPrefs.Save();
		}
		// The best check uses only the counted score, but the returned value also includes
		// collects still in flight.
		return score.value + collects.Count;
	}

	public bool CanSave()
	{
		return cards.Count == 0;
	}

	public void SaveScore()
	{
		PlayerPrefs.SetInt("cash", score.value + collects.Count);
		HandGfx.Data handData = new HandGfx.Data(handGfx);
		PlayerPrefs.SetString("rank", JsonUtility.ToJson(handData));
	}
}
