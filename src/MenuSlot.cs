/*
 * Keyboard and pad menu. Setup marks every entry enabled and snaps the anchor to the selected
 * text. After that, each Update either animates the anchor toward a target or reads edge-triggered
 * Vertical and Select input to move the selection or fire the selected entry's event. Moving past
 * the first or last entry plays a short nudge out and back instead. texts and events are parallel
 * lists matched by index, and Setup must run before Update because it fills disabled and sets
 * eventSelect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuSlot : MonoBehaviour {

	public Transform anchor;
	public List<Text> texts;
	public List<UnityEvent> events;
	public int selectionIndex = 0;

	private UnityEvent eventSelect;
	private Text textSelect;

	private Vector3 posSelect;

	private List<bool> disabled;

	// stores last input
	private float lastAxisY = 0f;
	private float lastAxisSelect = 0f;

	private bool scrolling = false;
	private bool nudge = false;

	private const float SPEED = 2f;
	private const float NUDGE = 3f;

	// Use this for initialization
	void Awake () {
		
	}
	
	public void Setup()
	{
		// The constructor sets capacity only; the loop adds one false per text so indexes line up
		// with texts.
		disabled = new List<bool>(texts.Count);
		for (int n=0;n<texts.Count;n++)
		{
			disabled.Add(false);
		}
		UpdateSelection(true);
	}

	// Update is called once per frame
	void Update () {
		float axis = Input.GetAxisRaw("Vertical");
		if (scrolling)
		{
			anchor.localPosition = Vector3.MoveTowards(anchor.localPosition, posSelect, SPEED);
			if (anchor.localPosition == posSelect)
			{
				if (nudge)
				{
					posSelect = textSelect.transform.localPosition;
					posSelect.y *= -1f;
					nudge = false;
				} else
				{
					scrolling = false;
				}
			}
		} else
		{
			float axisSelect = Input.GetAxisRaw("Select");
			bool confirmed = false;
			// Fires only on the frame the Select axis changes to a positive value, so holding it
			// does not repeat.
			if (axisSelect != lastAxisSelect && axisSelect > 0f)
			{
				if (disabled[selectionIndex])
				{
					SoundManager.Play("poker-fail");
				} else
				{
					eventSelect.Invoke();
					confirmed = true;
					SoundManager.Play("button-down");
				}
			} 
			lastAxisSelect = axisSelect;
			if (confirmed)
			{
				// Returning here skips the lastAxisY update for this frame.
				return;
			}
			// Only a change from rest to non-zero counts as a press: 0 to 1 moves once, while 1 to
			// 1 or 1 to -1 does nothing.
			if (axis!=lastAxisY && (lastAxisY == 0f && axis != 0f))
			{
				scrolling = true;
				SoundManager.Play("move", 0.25f);
				if (axis > 0f)
				{
					selectionIndex--;
					if (selectionIndex < 0)
					{
						selectionIndex = 0;
						// At the top edge the anchor first moves NUDGE (3) units down; once it
						// arrives, Update retargets the selected text, which gives a bounce.
						posSelect = anchor.localPosition + new Vector3(0f, -NUDGE);
						nudge = true;
						// Set here because the early return skips the assignment at the end of
						// Update.
						lastAxisY = axis;
						return;
					}
				}
				else if (axis < 0f)
				{
					selectionIndex++;
					if (selectionIndex >= texts.Count)
					{
						selectionIndex = texts.Count - 1;
						posSelect = anchor.localPosition + new Vector3(0f, NUDGE);
						nudge = true;
						lastAxisY = axis;
						return;
					}
				}
				UpdateSelection(false);
				posSelect = textSelect.transform.localPosition;
				posSelect.y *= -1f;
			}
		}
		lastAxisY = axis;
	}

	/// <summary>
	/// When moveTo is true the anchor snaps into place at once; when false, only the current text
	/// and event change and Update animates the move.
	/// </summary>
	public void UpdateSelection(bool moveTo)
	{
		textSelect = texts[selectionIndex];
		eventSelect = events[selectionIndex];
		if (moveTo)
		{
			posSelect = textSelect.transform.localPosition;
			posSelect.y *= -1f;
			anchor.localPosition = posSelect;
		}
	}

	public Text FindText(string search)
	{
		Text tx = null;
		foreach (Text t in texts)
		{
			// The first text containing the search string wins, so search strings must be unique
			// substrings.
			if (t.text.Contains(search))
			{
				tx = t;
				break;
			}
		}
		return tx;
	}
	
	public void SetToggleText(string search, bool value)
	{
		Text tx = FindText(search);
		if (tx != null)
		{
			string s = tx.text;
			if (value)
			{
				// Every occurrence is swapped, e.g. "sound off" becomes "sound on".
				s = s.Replace(" off", " on");
			}
			else
			{
				s = s.Replace(" on", " off");
			}
			tx.text = s;
		}
	}

	public void DisableText(string search, Color disableCol)
	{
		Text tx = FindText(search);
		if (tx != null)
		{
			tx.color = disableCol;
			int ind = texts.IndexOf(tx);
			disabled[ind] = true;
			if (selectionIndex == ind)
			{
				// Walks forward with wraparound from the disabled entry: with 4 entries and ind 3
				// it tries 0, 1 and then 2, and snaps to the first enabled one.
				for (int n=1;n<disabled.Count;n++)
				{
					selectionIndex = (n + ind) % disabled.Count;
					if (!disabled[selectionIndex])
					{
						UpdateSelection(true);
						break;
					}
				}
			}
		}
	}
}
