/*
 * Draws one board tile and its overlays, keeping the sprites in step with the Tile's state. The
 * constructor places the tile sprite by column and row, adds a reach shroud as its child, and
 * calls UpdateId, which adds or removes armour, inlet and harvester overlays. UpdateStatus, also
 * run from Main, picks the tile sprite from the death, locked and harvester flags. AddArmour and
 * CollectArmour change both Tile.armour and its overlay, and Kill destroys the tile sprite with
 * whichever overlays exist.
 */
using UnityEngine;
using Match3;

public class TileGfx : Gfx {

	protected SpriteRenderer armour;
	protected SpriteRenderer inlet;
	protected SpriteRenderer harvester;
	public SpriteRenderer reach;

	public Tile tile;
	
	public SpriteRenderer debugSprite;
	public Animator debugAnimator;

	public TileGfx (Tile tile) {
		this.tile = tile;
		tile.gfx = this;

		// Rows grow downward on screen: tile (2,3) at scale 1 sits at (2,-3).
		renderer = Gfx.level.CreateSpriteObj(Lib.spriteLookup["tile"], new Vector3(tile.x * Gfx.level.scale, -tile.y * Gfx.level.scale, Level.TILE_Z), "Tiles", "tile");
		reach = Gfx.level.CreateSpriteObj(Lib.inst.shroud, new Vector3(), "Reach", "reach", renderer.transform);

		gameObject = renderer.gameObject;
		UpdateId();
	}

	public void UpdateId() {
		// Each overlay is made only when it is not already shown, so calling this again adds none.
		if (tile.armour > 0) {
			if (armour == null) {
				armour = Gfx.level.CreateSpriteObj(Lib.spriteLookup["armour"], new Vector3(0f, 0f, -0.5f), "Armour", "tile", gameObject.transform);
			}
		}
		else if (armour != null) {
			Gfx.level.DestroySpriteObj(armour);
			armour = null;
		}

		// The inlet sprite sits one row above the tile; it is made only for tiles without
		// Tile.inlet and when the objective lacks LOCK_TILES, and UpdateId never removes it.
		if (tile.inlet == null && inlet == null && (Gfx.level.boardInit.objective & BoardData.Objective.LOCK_TILES) == 0) {
			inlet = Gfx.level.CreateSpriteObj(Lib.spriteLookup["spawn-down"], new Vector3(tile.x * Gfx.level.scale, -(tile.y - 1) * Gfx.level.scale, Level.TILE_Z), "Tiles", "inlet");
		}

		// Harvesters belong only to the bottom row and are drawn one row below it; bottom-row
		// tiles skip UpdateStatus here, so their sprite waits for Main.
		if (tile.y == Gfx.level.board.data.height - 1) {
			if (tile.harvester) {
				if (harvester == null) {
					harvester = Gfx.level.CreateSpriteObj(Lib.spriteLookup["harvester"], new Vector3(tile.x * Gfx.level.scale, -(tile.y + 1) * Gfx.level.scale, Level.TILE_Z), "Tiles", "harvester");
				}
			}
			else if (harvester != null) {
				Gfx.level.DestroySpriteObj(harvester);
				harvester = null;
			}
		} else {
			UpdateStatus();
		}
	}

	/// <summary>
	/// Returns false and changes nothing if the tile already has armour; otherwise sets it to 1 and
	/// draws the overlay.
	/// </summary>
	public bool AddArmour() {
		if (tile.armour == 0) {
			tile.armour = 1;
			armour = Gfx.level.CreateSpriteObj(Lib.spriteLookup["armour"], new Vector3(0f, 0f, -0.5f), "Armour", "tile", gameObject.transform);
			return true;
		}
		return false;
	}

	public void UpdateReach(PlayerControl player) {
		int dist = player.player.coin.DistTo(tile);
		// The shroud covers tiles beyond the player's energy: with energy 3, a tile 4 away is
		// shrouded but one 3 away is not.
		if (dist > player.energy) {
			reach.color = Color.white;
		} else {
			reach.color = Color.clear;
		}
	}

	/// <summary>
	/// Zeroes the tile's armour, plays debris and a collect effect credited to owner, then removes
	/// the overlay.
	/// </summary>
	public void CollectArmour(AnimManager animManager, PlayerControl owner) {
		tile.armour = 0;
		animManager.CreateDebris("armour", tile.x, tile.y);
		animManager.CreateCollect(Gfx.level.FxTilePosition(tile.x, tile.y), owner, "armour", false);
		Gfx.level.DestroySpriteObj(armour);
		armour = null;
	}

	public override void Main() {
		UpdateStatus();
	}

	public void UpdateStatus() {
		// Death outranks locked, and harvester tiles use their own versions of the same three
		// sprites.
		if (tile.harvester) {
			if (tile.death > 0) {
				renderer.sprite = Lib.spriteLookup["tile-harvester-death"];
			}
			else if (tile.locked > 0) {
				renderer.sprite = Lib.spriteLookup["tile-harvester-locked"];
			}
			else {
				renderer.sprite = Lib.spriteLookup["tile-harvester"];
			}
		}
		else if (tile.death > 0) {
			renderer.sprite = Lib.spriteLookup["tile-death"];
		}
		else if (tile.locked > 0) {
			renderer.sprite = Lib.spriteLookup["tile-locked"];
		}
		else {
			renderer.sprite = Lib.spriteLookup["tile"];
		}
	}

	public void SetDebugSprite() {
		if (tile.coin != null) {
			// Masking keeps only the coin-type bits, which key the animated flag, the trigger name
			// and the sprite name.
			Coin.ID id = tile.coin.id & Coin.coinMask;
			if (CoinGfx.animatedID[id]) {
				this.debugAnimator.enabled = true;
				this.debugAnimator.SetTrigger(Coin.idToString[id]);
			} else {
				this.debugAnimator.enabled = false;
				// The player coin uses the player0 sprite rather than one named by its id.
				if (id == Coin.ID.PLAYER) {
					debugSprite.sprite = Lib.spriteLookup["player0"];
				} else {
					debugSprite.sprite = Lib.spriteLookup[Coin.idToString[id]];
				}
			}
		} else {
			this.debugAnimator.enabled = false;
			// An empty tile shows the locked tile sprite in the debug view.
			debugSprite.sprite = Lib.spriteLookup["tile-locked"];
		}
	}

	/// <summary>
	/// pool is passed through to every destroy call.
	/// </summary>
	public override void Kill(bool pool = true) {
		Gfx.level.DestroySpriteObj(renderer, pool);
		if (armour != null) {
			Gfx.level.DestroySpriteObj(armour, pool);
		}
		if (inlet != null) {
			Gfx.level.DestroySpriteObj(inlet, pool);
		}
		if (harvester != null) {
			Gfx.level.DestroySpriteObj(harvester, pool);
		}
	}
}
