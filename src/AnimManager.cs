/*
 * Runs the per-frame animation for a match-3 level: tile animation groups (AnimTiles) and
 * free-moving effects (Gfx). Factory methods create a group, set its owner and direction, add it
 * to groups and usually lock its tiles, and return it so callers can chain or begin it. Main steps
 * the unpaused groups, finishes completed ones, updates effects and tile effects, then prunes
 * completed groups. A DROP group that completes during play can trigger DropCheck, which chains a
 * match animation into a new drop, so cascades repeat until the board has no match.
 */
using UnityEngine;
using System.Collections.Generic;
using Match3;
using System;

public class AnimManager
{
	public Level level;

	public List<AnimTiles> groups;

	public List<Gfx> gfxs;

	/// <summary>
	/// Never assigned in this class; Kill only clears it when something else has set it.
	/// </summary>
	public Dictionary<BezierGfx, PlayerControl> pathPlayerLookup;

	/// <summary>
	/// Shared by every debris piece from CreateDebris, along with damping, which is applied per
	/// axis.
	/// </summary>
	static public Vector2 gravity = new Vector2(0, -0.5f);

	static public Vector2 damping = new Vector2(0.98f, 0.98f);

	/// <summary>
	/// Used only to vary collect speed; the other random values here come from XorRandom.
	/// </summary>
	public System.Random random;

	public AnimManager(Level level)
	{
		this.level = level;
		groups = new List<AnimTiles>();
		gfxs = new List<Gfx>();
		random = new System.Random();
	}

	public void Main()
	{
		// If several DROP groups complete in one frame, the owner of the last one in list order is
		// used.
		PlayerControl dropOwner = null;

		// run each animation
		foreach (AnimTiles anim in groups)
		{
			if(!anim.paused)
			{
				anim.Main();
				if(anim.complete)
				{
					anim.finish();
					if(anim.id == AnimTiles.ID.DROP)
					{
						dropOwner = anim.owner;
					}
				}
			}
		}

		// run each Gfx
		for (int i = gfxs.Count - 1; i > -1; i--)
		{
			Gfx gfx = gfxs[i];
			if(gfx.active)
			{
				gfx.Main();
			}
			else
			{
				gfx.Kill(true);
				gfxs.Remove(gfx);
			}
		}

		// run tile gfxs
		for (int i = 0; i < level.tileGfxs.Length; i++)
		{
			level.tileGfxs[i].Main();
		}

		// drop check
		if(dropOwner != null && level.state == Level.State.PLAY && level.playerControls[0].energy > 0)
		{
			DropCheck(dropOwner);
		}

		if(groups.Count > 0)
		{
			// Completed groups are removed here and not inside the foreach, because changing a
			// List while enumerating it throws.
			groups.RemoveAll(x => x.complete);
		}
	}

	/// <summary>
	/// Removes the group at once instead of waiting for the sweep at the end of Main.
	/// </summary>
	public void FinishMoveGroup(AnimTiles group)
	{
		group.SnapCoins();
		group.finish();
		groups.Remove(group);
	}

	public AnimTiles PlayerSwap(Tile playerTile, Tile swapTile, Player.Dir dir, PlayerControl owner)
	{
		List<Tile> tiles = new List<Tile>();
		tiles.Add(playerTile);
		tiles.Add(swapTile);

		AnimTiles group = new AnimTiles(AnimTiles.ID.PLAYER, tiles, this, level);
		group.owner = owner;
		group.dir = dir;
		groups.Add(group);
		return group;
	}

	/// <summary>
	/// Builds the same two-tile PLAYER group as PlayerSwap.
	/// </summary>
	public AnimTiles Transform(Tile playerTile, Tile swapTile, Player.Dir dir, PlayerControl owner)
	{
		List<Tile> tiles = new List<Tile>();
		tiles.Add(playerTile);
		tiles.Add(swapTile);

		AnimTiles group = new AnimTiles(AnimTiles.ID.PLAYER, tiles, this, level);
		group.owner = owner;
		group.dir = dir;
		groups.Add(group);

		return group;
	}

	public AnimTiles CoinWrap(int n, Player.Dir dir, PlayerControl owner)
	{
		// The board supplies line n along dir. The whole line is animated as one WRAP group.
		List<Tile> tiles = level.board.GetLineOfTiles(n, dir);
		AnimTiles group = new AnimTiles(AnimTiles.ID.WRAP, tiles, this, level);
		group.owner = owner;
		group.dir = dir;
		groups.Add(group);

		return group;
	}

	public AnimTiles PlayerHump(Tile playerTile, Player.Dir dir)
	{
		List<Tile> tiles = new List<Tile>();
		tiles.Add(playerTile);

		AnimTiles group = new AnimTiles(AnimTiles.ID.HUMP, tiles, this, level);
		group.dir = dir;
		groups.Add(group);
		group.LockTiles();
		return group;
	}

	public AnimTiles GetSpecial(Tile tile)
	{
		List<Tile> tiles = new List<Tile>(){tile};
		tiles.Add(tile);

		AnimTiles group = new AnimTiles(AnimTiles.ID.SPECIAL, tiles, this, level);
		groups.Add(group);
		group.LockTiles();
		return group;
	}

	/// <summary>
	/// Uses MatchLockTiles rather than LockTiles, and locks before the group is registered.
	/// </summary>
	public AnimTiles MatchAnim(List<Tile> tiles, List<Coin> specials, List<Coin> caged, List<Tile> tapped,
		List<Match> matches, Player.Dir dir, PlayerControl owner)
	{
		AnimTiles group = new AnimTiles(AnimTiles.ID.MATCH, tiles, this, level);
		group.specials = specials;

		group.matches = matches;
		group.caged = caged;
		group.tapped = tapped;
		group.owner = owner;
		group.dir = dir;
		group.MatchLockTiles();
		groups.Add(group);
		return group;
	}

	public AnimTiles CoinDrop(List<Tile> tiles, List<Tile> spawnTiles)
	{
		AnimTiles group = new AnimTiles(AnimTiles.ID.DROP, tiles, this, level);
		groups.Add(group);
		group.LockTiles();
		group.spawnTiles = spawnTiles;
		return group;
	}

	/// <summary>
	/// blockBonus is static, so it is reset for every CashIn. The tile list is copied so the loop
	/// does not depend on the board's own list.
	/// </summary>
	public AnimTiles CashIn(PlayerControl owner)
	{
		AnimTiles.blockBonus = 0;
		List<Tile> tiles = new List<Tile>(level.board.tiles);

		AnimTiles first = null;
		AnimTiles prev = null;

		// Builds one CASH_IN group per board tile, each chained to the previous one so they play in
		// board order; the head is returned, or null when the board has no tiles.
		foreach(Tile tile in tiles)
		{
			AnimTiles group = new AnimTiles(AnimTiles.ID.CASH_IN, new List<Tile>(){tile}, this, level);
			group.owner = owner;
			group.dir = Player.Dir.RIGHT;
			groups.Add(group);
			group.LockTiles();

			if(prev != null)
			{
				prev.chain(group);
			}
			prev = group;

			if(first == null)
			{
				first = group;
			}
		}

		return first;
	}

	/// <summary>
	/// ResolveMatch fills the four empty lists. GetInletPaths turns the cleared tiles into the
	/// tiles to refill. The match group is chained to the drop group and only the match group is
	/// begun. When the drop completes, Main calls DropCheck again.
	/// </summary>
	public void DropCheck(PlayerControl owner)
	{
		if(level.board.CheckMatch())
		{
			List<Coin> specials = new List<Coin>();
			List<Tile> allTiles = new List<Tile>();
			List<Coin> caged = new List<Coin>();
			List<Tile> tapped = new List<Tile>();

			level.board.ResolveMatch(allTiles, specials, caged, tapped);
			List<Tile> emptyTiles = level.board.GetInletPaths(allTiles);

			// The board's matches are copied so later board changes do not alter this group's
			// list.
			AnimTiles matchAnim = MatchAnim(allTiles, specials, caged, tapped, new List<Match>(level.board.matches), Player.Dir.UP, owner);
			AnimTiles dropAnim = CoinDrop(emptyTiles, allTiles);
			matchAnim.chain(dropAnim);
			matchAnim.begin();
		}
	}

	/// <summary>
	/// Registers a group with no owner, direction or tile locks. The caller sets these.
	/// </summary>
	public AnimTiles AddGroup(AnimTiles.ID id, List<Tile> tiles)
	{
		AnimTiles group = new AnimTiles(id, tiles, this, level);
		groups.Add(group);
		return group;
	}

	public void CreateDebris(string name, int x, int y)
	{
		Sprite[] sprites = Lib.pieceSpriteLookup[name];
		for (int i = 0; i < sprites.Length; i++)
		{
			Vector3 v = level.FxTilePosition(x, y);
			SpriteRenderer piece = level.CreateSpriteObj(sprites[i], v, "fx", "piece", level.fxAnchor.transform);
			// Each piece starts with an x velocity in [-1.5, 1.5] and an upward y velocity in [3,
			// 6]. It returns to the level sprite pool when killed.
			GravityGfx gfx = new GravityGfx(piece, new Vector2(v.x, v.y), new Vector2(XorRandom.GetFloat(-1.5f, 1.5f), XorRandom.GetFloat(3f, 6f)), damping, gravity);
			gfx.killMethod = Gfx.KillMethod.LEVEL_SPRITE_POOL;
			gfxs.Add(gfx);
		}
	}

	public void CreateCollect(Vector3 v, PlayerControl owner, string name = "coin", bool forceCoin = false)
	{
		GameObject gameObj = GameObject.Instantiate(level.collectPrefab);
		gameObj.transform.localScale = level.spriteScaleVec;
		gameObj.transform.parent = level.fxAnchor.transform;

		Vector3 p1 = v;
		Vector3 p2 = owner.scorePanel.collectDest;
		float speed = 0.025f;

		if(name == "armour" || name == "block")
		{
			speed = 0.02f;
		}
		else if(name == "marker")
		{
			speed = 0.015f;
		}
		// NextDouble is in [0, 1), so a coin's speed falls in (0.015, 0.025] and a marker's in
		// (0.005, 0.015].
		speed -= (float)random.NextDouble() * 0.01f;

		// The start control point is displaced by three times the level scale and the end one by
		// the scale, which bends each path differently.
		BezierGfx gfx = new BezierGfx(p1, p2, XorRandom.Displace(p1, level.scale * 3f), XorRandom.Displace(p2, level.scale), speed, gameObj, 20, 32);
		gfx.killMethod = Gfx.KillMethod.DESTROY_OBJ;
		gfxs.Add(gfx);
		// The effect is also tracked by the score panel as well as in gfxs.
		owner.scorePanel.collects.Add(gfx);
		Animator anim = gameObj.GetComponent<Animator>();
		// "poker" reuses the coin animation, but its sound is still "poker-collect".
		if(name == "poker")
		{
			anim.SetTrigger("coin");
		}
		else
		{
			anim.SetTrigger(name);
		}
		SoundManager.PlaySfx(name+"-collect", 1f);
	}

	public void CreateCard(Coin.ID id, Vector3 v, PlayerControl owner)
	{
		GameObject gameObj = GameObject.Instantiate(level.cardPrefab);
		gameObj.transform.localScale = level.spriteScaleVec;
		gameObj.transform.parent = level.fxAnchor.transform;
		string name = Coin.idToString[id];

		Vector3 p1 = v;
		Vector3 p2 = owner.scorePanel.NextCardPos();
		float speed = 0.025f;

		BezierGfx gfx = new BezierGfx(p1, p2, XorRandom.Displace(p1, level.scale * 3f), XorRandom.Displace(p2, level.scale), speed, gameObj, 20, 0);
		gfx.killMethod = Gfx.KillMethod.DESTROY_OBJ;
		gfxs.Add(gfx);
		owner.scorePanel.cards.Add(gfx);

		Animator anim = gameObj.GetComponent<Animator>();
		anim.SetInteger("index", Coin.idToInt[id]);
		anim.SetTrigger("appear");
		gfx.gameObject.name = name;
	}

	public void CreateCardCollect(PlayerControl owner, Coin.ID[] cardIds)
	{
		GameObject gameObj = GameObject.Instantiate(level.handPrefab, owner.scorePanel.hand.transform.position, Quaternion.identity);
		gameObj.transform.parent = level.fxAnchor.transform;
		HandLib handLib = gameObj.GetComponent<HandLib>();

		HandGfx gfx = new HandGfx(gameObj, handLib.cards, handLib.rank, owner);
		gfx.SetCards(cardIds);
		// Subtracting (0, -scale*1.5) moves the hand up. With scale 2, it rises 3 units, eased
		// over a duration of 30.
		gfx.SetMove(gameObj.transform.position - new Vector3(0, -level.scale * 1.5f), Easing.QuadEaseOut, 30);
		gfxs.Add(gfx);
	}

	public void Kill(bool pool = true)
	{
		// Every group and effect is killed with the same pool flag before both lists are cleared.
		groups.ForEach(x=>x.Kill(pool));
		for (int i = 0; i < gfxs.Count; i++)
		{
			gfxs[i].Kill(pool);
		}
		groups.Clear();
		gfxs.Clear();
		if(pathPlayerLookup != null)
		{
			pathPlayerLookup.Clear();
		}
	}
}
