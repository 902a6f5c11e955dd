/*
 * Drives a hint trace on the board: while PathBoard is COMPLETE, a sprite starts at the first
 * player's coin and eases from tile to tile along the found path, looping. A countdown in count
 * delays each hint, and charges kept in PlayerPrefs govern it: free charges are used up
 * automatically, after which a hint waits on chargeStop until SpendCharge clears it. Update must
 * run every frame; any state other than SEARCH or COMPLETE resets the sprite, stack and button
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

public class PathBoardGfx : EaseGfx {
	public PathBoard pathBoard;
	public PathButton pathButton;
	/// <summary>
	/// Nodes still to visit, popped one per leg and refilled from the path when empty.
	/// </summary>
	public Stack<PathBoard.Node> nodes;
	public PathBoard.Node current;

	/// <summary>
	/// Frames left before a hint shows; SEARCH never takes it below 1, so it reaches 0 in COMPLETE.
	/// </summary>
	public int count;
	public int charges;
	public bool freeCharges;
	public bool chargeStop;

	public const int FREE_CHARGES = 3;
	public const int CHARGES = 6;

	public const int DELAY = 120;
	public const int HIDE_DELAY = 180;
	public const int BUTTON_DELAY = 300;

	static EaseGfx.Ease ay;

	public PathBoardGfx (PathBoard pathBoard, PathButton pathButton, Level level) {
		this.pathBoard = pathBoard;
		this.pathButton = pathButton;
		pathButton.Init(this, level);
		this.renderer = level.CreateSpriteObj(Lib.inst.path, new Vector3(), "path", "path", level.anchor.transform);
		gameObject = renderer.gameObject;
		renderer.color = Color.clear;
		nodes = new Stack<PathBoard.Node>();
		count = PathBoardGfx.DELAY;
		active = true;

		freeCharges = PlayerPrefs.GetInt("freeCharges", 1) == 1;
		charges = PlayerPrefs.GetInt("help", PathBoardGfx.FREE_CHARGES);
		// With no free charges left, the first hint starts blocked until SpendCharge runs.
		chargeStop = !freeCharges;
	}

	public void SpendCharge() {
		// Spends at most one charge per stop; clearing chargeStop lets the COMPLETE branch start
		// the trace.
		if (chargeStop) {
			charges -= 1;
			SaveCharges();
			chargeStop = false;
		}
	}

	public void SaveCharges() {
		PlayerPrefs.SetInt("help", charges);
		PlayerPrefs.SetInt("freeCharges", freeCharges ? 1 : 0);
	}

	public void ClearCharges() {
		PlayerPrefs.SetInt("help", PathBoardGfx.FREE_CHARGES);
		PlayerPrefs.SetInt("freeCharges", 1);
	}

	public void Hide() {
		pathBoard.Clear();
		Update();
	}

	public void HideButton() {
		// Only acts when the countdown has run out and the button is still up and unpaid;
		// HIDE_DELAY then restarts the countdown to showing it again.
		if (pathBoard.state == PathBoard.State.COMPLETE && count == 0 && !pathButton.hiding && chargeStop) {
			pathButton.Dismiss();
			count = PathBoardGfx.HIDE_DELAY;
		}
	}

	public void Update() {
		switch (pathBoard.state) {
			case PathBoard.State.SEARCH:
				active = true;
				if (count > 1) {
					count--;
				}
				break;
			case PathBoard.State.COMPLETE:
				active = true;

				if (freeCharges && pathBoard.path == null) {
					return;
				}

				if (count > 0) {
					count--;

					// A missing path shortens long waits, e.g. BUTTON_DELAY 300 becomes 120 on the
					// next frame.
					if (pathBoard.path == null && count > DELAY) {
						count = DELAY;
					}

					if (count == 0) {
						// In free mode each hint reached during play costs a charge; starting from
						// 3, the third hint switches to paid mode with 6. These fields are not
						// written to PlayerPrefs here.
						if (freeCharges) {
							if (Gfx.level.state == Level.State.PLAY) {
								charges -= 1;
							}

							if (charges <= 0) {
								charges = PathBoardGfx.CHARGES;
								freeCharges = false;
							}
						}
						else {
							pathButton.Show();
						}
					}
					return;
				}

				if (chargeStop) {
					return;
				}

				if (current == null) {
					if (nodes.Count == 0) {
						renderer.color = Color.white;
						renderer.transform.localPosition = Gfx.level.playerControls[0].coinGfx.renderer.transform.localPosition;
						// path[0] is pushed twice, so pops run from the last node back to the
						// first, which comes up twice; once the stack empties the sprite jumps
						// back to the coin and the trace repeats.
						nodes.Push(pathBoard.path[0]);
						foreach (PathBoard.Node node in pathBoard.path) {
							nodes.Push(node);
						}
					}

					start = pos = renderer.transform.localPosition;
					current = nodes.Pop();
					dest = Gfx.level.TilePosition(current.x, current.y);
					ease = Easing.QuintEaseOut;
					var stepSize = 16;
					var distance = Vector3.Distance(start, dest);
					// Gives 16 steps per tile of distance, e.g. two tiles apart gives 32.
					steps = Mathf.Floor(distance / Gfx.level.scale * stepSize);
					t = 0;
				}
				else {
					if (UpdateMove()) {
						current = null;
					}
				}
				break;

			default:
				// active makes this reset run only once after leaving the hint states.
				if (active) {
					count = PathBoardGfx.DELAY;
					renderer.color = Color.clear;
					nodes.Clear();
					pathButton.Dismiss();
					if (!freeCharges) {
						chargeStop = true;
						count = PathBoardGfx.BUTTON_DELAY;
					}
					active = false;
				}
				break;
		}
	}
}

public static class SpliceExtension {
	// remove [Start, Start + Size) from Source and return as a new list
	public static List<T> Splice<T>(this List<T> Source, int Start, int Size) {
		// E.g. [a,b,c,d] with Start 1 and Size 2 returns [b,c] and leaves [a,d]; a span past the
		// end makes RemoveRange throw, leaving Source unchanged.
		List<T> head = Source.Skip(Start).Take(Size).ToList();
		Source.RemoveRange(Start, Size);
		return head;
	}
}
