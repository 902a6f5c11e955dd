/*
 * Slide-in help button for the path board. Init loads the sprites and parks the button offscreen.
 * Show picks the words, background and icon from the current charge count and path. FixedUpdate
 * slides the button one unit per step between the hide and up positions. Click cashes in at zero
 * charges, places a bomb on the player's neighbouring tile when there is no path, or otherwise
 * spends a charge, and then hides. Init must run before Show or Click because it sets level,
 * pathBoard and the sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Match3;

public class PathButton : MonoBehaviour {

	public Image wordsImage;
	public Image iconImage;
	public Image buttonImage;
	public RectTransform rectTransform;
	public PathBoard pathBoard;
	public PathBoardGfx pathBoardGfx;
    public Level level;

	private Sprite buttonSprite;
	private Sprite buttonSpriteLit;
	private Sprite guideSprite;
	private Sprite bombSprite;
	private Sprite cashInSprite;

	public bool mouseOver = false;
	public bool hiding = false;
    public Vector3 v;
    public bool posInit = true;
    public Vector3 up;
    public Vector3 hide;

	public void Init(PathBoardGfx pathBoardGfx, Level level)
	{
		this.level = level;
        this.pathBoardGfx = pathBoardGfx;
        pathBoard = level.pathBoard;
		transform.localPosition = new Vector3(CamCtrl.HALF_WIDTH - rectTransform.sizeDelta.x * 0.5f, 0f);
        // up and hide are taken only on the first Init, so later calls keep the first positions.
        if (posInit)
        {
            up = transform.localPosition;
            hide = transform.localPosition + new Vector3(rectTransform.sizeDelta.x + 5f, 0f);
            posInit = false;
        }
        // Starts hidden; v tracks the position that FixedUpdate moves.
        transform.localPosition = v = hide;
        hiding = true;
		    buttonSprite = Lib.inst.helpBack[0];
		    buttonSpriteLit = Lib.inst.helpBack[1];
		    guideSprite = Lib.inst.helpIcon[0];
		    bombSprite = Lib.inst.helpIcon[1];
		    cashInSprite = Lib.inst.helpIcon[2];
	}

	public void Dismiss()
	{
		hiding = true;
	}

	public void Show()
	{
		// helpPanel is indexed by charges, so it needs an entry for every charge count that can
		// occur here.
		wordsImage.sprite = Lib.inst.helpPanel[pathBoardGfx.charges];
		Sprite spr = guideSprite;
		// Zero charges shows the lit button with the cash-in icon; otherwise the bomb icon appears
		// when there is no path and the guide icon when there is one.
		if (pathBoardGfx.charges == 0)
		{
			buttonImage.sprite = buttonSpriteLit;
			spr = cashInSprite;
		}
		else
		{
			buttonImage.sprite = buttonSprite;
			if (pathBoard.path == null)
			{
				spr = bombSprite;
			}
		}
		iconImage.sprite = spr;
		hiding = false;
	}

	public void Click()
	{
		if (!hiding)
		{
			if (pathBoardGfx.charges == 0)
			{
				level.CashIn(pathBoard.path != null);
			}
			else
			{
				if (pathBoard.path == null)
				{
					Player p = level.playerControls[0].player;
					int neighbour = p.GetNeighbour();
					// If GetNeighbour returns the player's own coin index, there is nothing to
					// bomb, so the click is ignored and the button stays shown.
					if (neighbour != p.coin.n) {
						level.board.tiles[neighbour].coin.SetBomb();
						AnimTiles at = level.animManager.GetSpecial(level.board.tiles[neighbour]);
						at.begin();
						// The new count is stored through SaveCharges and also directly under the
						// "charges" key.
						pathBoardGfx.charges--;
						pathBoardGfx.SaveCharges();
						PlayerPrefs.SetInt("charges", pathBoardGfx.charges);
						if (level.player0.energy > 0)
						{
							Debug.Log("push backup");
							level.madeABackup = false;
						}
					} else
					{
						return;
					}
				} else
				{
					pathBoardGfx.SpendCharge();
				}
			}
			hiding = true;
		}
	}

	void FixedUpdate()
	{
		if (hiding)
		{
			if (v.x < hide.x)
			{
				// One unit per fixed step, so a slide takes about the button's width plus 5 steps.
				v.x++;
				transform.localPosition = v;
			}
		} else
		{
			if (v.x > up.x)
			{
				v.x--;
				transform.localPosition = v;  
			}
			// Click sets hiding on most paths, so holding Help normally acts only once per
			// showing.
			if (Input.GetAxis("Help") > 0f)
			{
				Click();
			}
		}
	}

	void Update()
	{
		if (!hiding)
		{
			// A mouse press that is not on this button hides it through the board graphics while
			// chargeStop is set.
			if (Input.GetMouseButton(0) && EventSystem.current.currentSelectedGameObject != this.gameObject)
			{
				// dismiss the help button if we're laying a path
				if (pathBoardGfx.chargeStop) {
					pathBoardGfx.HideButton();
				}
			}
		}
	}
}
