/*
 * Drives the on-screen object for one Coin. The constructor creates the prefab at the coin's tile
 * and links coin.gfx back to this object. SetId turns the coin's id bits into either animator
 * triggers or a fixed sprite, and adds or removes marker, cage and slot-reel children. SetMove
 * turns a board move into start, dest, ease and steps, which the inherited UpdateMove then plays
 * frame by frame. coin.x and coin.y must already hold the new tile before SetMove, SetAtCoin or
 * SetToCoin run, because the destination is computed from them.
 */
using System.Collections.Generic;
using UnityEngine;
using Match3;

public class CoinGfx : EaseGfx
{
  public enum Move
  {
    DROP,
    COIN_SWAP,
    PLAYER_SWAP,
    WRAP,
    HUMP,
  }

  /// <summary>
  /// Frames per tile of travel, since SetMove multiplies the distance in tiles by this value; a
  /// one-tile swap takes 1 × 16 = 16 steps.
  /// </summary>
  public const int MOVE_FRAMES = 16;
  /// <summary>
  /// Frames per tile for drops; a three-tile drop takes 3 × 6 = 18 steps.
  /// </summary>
  public const int DROP_FRAMES = 6;
  /// <summary>
  /// Z added per row, so rows further down the board get a larger z; for example, row 5 sits at
  /// COIN_Z + 0.005.
  /// </summary>
  public const float DEPTH_SORT_Z = 0.001f;

  public Animator animator;
  public Animator slotsInAnim;
  public Animator slotsOutAnim;
  public Coin coin;
  public PlayerControl playerControl;  // for player coins
  public SpriteRenderer marker;
  public SpriteRenderer cage;

  public int moveDelay;
  public float zIndex;  // for depth sorting

  // for debug
  public SpriteRenderer debugSprite;
  public Animator debugAnimator;

  /// <summary>
  /// SetId looks this up with id &amp; coinMask to choose between animator triggers (true) and a
  /// fixed sprite (false). A masked id with no key here throws KeyNotFoundException. Combinations
  /// such as RED|BLOCK are separate keys, so a masked id carrying both bits is found as a single
  /// entry.
  /// </summary>
  public static Dictionary<Coin.ID, bool> animatedID = new Dictionary<Coin.ID, bool>
  {
    { Coin.ID.NONE, false },
    { Coin.ID.DEAD, false },
    { Coin.ID.ALL, true },
    { Coin.ID.GEM, true },
    { Coin.ID.RED, true },
    { Coin.ID.BLUE, true },
    { Coin.ID.YELLOW, true },
    { Coin.ID.CYAN, true },
    { Coin.ID.PINK, true },
    { Coin.ID.ORANGE, true },
    { Coin.ID.SKULL, true },
    { Coin.ID.BOMB, true },
    { Coin.ID.NUKE, true },
    { Coin.ID.PLAYER, true },
    { Coin.ID.BLOCK, true },
    { Coin.ID.RED | Coin.ID.BLOCK, true },
    { Coin.ID.BLUE | Coin.ID.BLOCK, true },
    { Coin.ID.YELLOW | Coin.ID.BLOCK, true },
    { Coin.ID.CYAN | Coin.ID.BLOCK, true },
    { Coin.ID.PINK | Coin.ID.BLOCK, true },
    { Coin.ID.ORANGE | Coin.ID.BLOCK, true },
    { Coin.ID.RED | Coin.ID.PINK | Coin.ID.YELLOW | Coin.ID.ORANGE | Coin.ID.CYAN | Coin.ID.BLUE | Coin.ID.BLOCK, true },
    { Coin.ID.DIE, true },
    { Coin.ID.SLOTS, false },
    { Coin.ID.INIT, false },
    { Coin.ID.PLAY, false },
    { Coin.ID.GLASS, true },
  };

  protected Move move;

  /// <summary>
  /// Uses the static Gfx.level, so that must be set first. SetId runs last because it needs
  /// renderer and animator.
  /// </summary>
  public CoinGfx(Coin coin)
  {
    this.coin = coin;
    coin.gfx = this;
    gameObject = level.CreatePrefabAt(level.coinPrefab, coin.x, coin.y, Level.COIN_Z);
    renderer = gameObject.GetComponent<SpriteRenderer>();
    animator = gameObject.GetComponent<Animator>();
    moveDelay = 0;
    zIndex = Level.COIN_Z + coin.y * DEPTH_SORT_Z;
    SetId(coin.id);
  }


  /// <summary>
  /// Removes an unwanted marker or cage before applying the base graphics, and creates one only
  /// when it is missing. This keeps repeated calls with the same id from stacking extra children.
  /// </summary>
  public void SetId(Coin.ID id)
  {
    // set the base graphics
    Coin.ID baseId = id & Coin.coinMask;

    // marker?
    if ((id & Coin.ID.MARKER) == 0 && marker != null)
    {
      level.DestroySpriteObj(marker);
      marker = null;
    }

    // cage?
    if ((id & Coin.ID.CAGE) == 0 && cage != null)
    {
      level.DestroySpriteObj(cage);
      cage = null;
    }

    // animation?
    if (animatedID[baseId])
    {
      animator.enabled = true;

      // die?
      if ((id & Coin.ID.DIE) != 0)
      {
        // For DIE ids the count bits of the id go to the animator's "count" parameter.
        animator.SetInteger("count", (int)id & (int)Coin.countMask);
      }

      // player?
      if ((id & Coin.ID.PLAYER) != 0)
      {
        // Player coins sort on the Players layer and always use a count of 6.
        renderer.sortingLayerName = "Players";
        animator.SetInteger("count", 6);
      }

      // The trigger is named after the base id, so every animated base id needs an idToString
      // entry.
      animator.SetTrigger(Coin.idToString[baseId]);
    }
    else
    {
      animator.enabled = false;
      // A non-animated coin shows a static sprite looked up by the name of the full id, not the
      // masked one.
      renderer.sprite = Lib.spriteLookup[Coin.GetNameFromId(id)];
    }

    // marker?
    if ((id & Coin.ID.MARKER) != 0 && marker == null)
    {
      marker = level.CreateSpriteObj(Lib.spriteLookup["marker"], new Vector3(0, 0, -0.1f), "Coins", "marker", gameObject.transform);
    }

    // cage?
    if ((id & Coin.ID.CAGE) != 0 && cage == null)
    {
      string sprite = "cage";
      // The LOCK bit chooses the lock-cage art. RemoveCage uses the same rule, so its debris
      // matches.
      if ((id & Coin.ID.LOCK) != 0)
        sprite = "lock-cage";
      cage = level.CreateSpriteObj(Lib.spriteLookup[sprite], new Vector3(0, 0, -0.2f), "Coins", sprite, gameObject.transform);
    }

    // slots?
    if ((id & Coin.ID.SLOTS) != 0)
    {
      GameObject go = level.CreatePrefabAt(level.slotsInPrefab, coin.x, coin.y, Level.COIN_Z);
      go.transform.SetParent(renderer.transform, true);
      slotsInAnim = go.GetComponent<Animator>();
      go = level.CreatePrefabAt(level.slotsOutPrefab, coin.x, coin.y, Level.COIN_Z);
      go.transform.SetParent(renderer.transform, true);
      slotsOutAnim = go.GetComponent<Animator>();
      slotsInAnim.SetTrigger(Coin.idToString[id & Coin.ID.ALL]);  // blank reel.
    }
  }


  /// <summary>
  /// Plays the out reel with the current face and the in reel with a face picked at random from
  /// Coin.slotsIds. It then rewrites coin.id to SLOTS plus that face, which drops any other bits.
  /// The reel animators exist only after SetId has run with the SLOTS bit set.
  /// </summary>
  public void RollSlots(System.Random rng)
  {
    // start off the out animation.
    Coin.ID oldId = coin.id & Coin.ID.ALL;
    slotsOutAnim.SetTrigger(Coin.idToString[oldId]);
    // start in to the new animation.
    Coin.ID newId = Coin.slotsIds[rng.Next(Coin.slotsIds.Length)];
    coin.id = Coin.ID.SLOTS | newId;
    slotsInAnim.SetTrigger(Coin.idToString[newId]);
  }


  // sets the debug sprite to show in front of players
  public void SetDebugSprite()
  {
    // Turning off the debug animator stops it from overwriting the static sprite set on the next
    // line.
    debugAnimator.enabled = false;
    debugSprite.sprite = Lib.spriteLookup[Coin.GetNameFromId(coin.id)];
  }


  public void SpinCoin(Player.Dir dir, bool interrupt = false)
  {
    Coin.ID baseId = coin.id & Coin.coinMask;

    // only some coins can spin
    if ((baseId & (Coin.ID.PLAYER | Coin.ID.GEM | Coin.ID.BOMB | Coin.ID.DIE)) != 0)
      return;

    // do we need to interrupt whatever it's doing?
    if (interrupt)
    {
      // Re-triggers the base state first, so the spin starts cleanly instead of queuing behind the
      // current animation. Player.Dir.NONE matches no case below and triggers nothing.
      animator.SetTrigger(Coin.idToString[baseId]);
    }

    switch (dir)
    {
      case Player.Dir.UP: animator.SetTrigger("spin-up"); break;
      case Player.Dir.RIGHT: animator.SetTrigger("spin-right"); break;
      case Player.Dir.DOWN: animator.SetTrigger("spin-down"); break;
      case Player.Dir.LEFT: animator.SetTrigger("spin-left"); break;
    }
  }


  // restart a hit animation
  public void AnimHit()
  {
    animator.SetTrigger("hit");
  }


  /// <summary>
  /// Converts the current local position back into tile coordinates. y is negated because tile rows
  /// count downward while local y grows upward. Flooring gives the tile that a coin partway through
  /// a move sits in, so a position 2.5 tiles along gives x = 2.
  /// </summary>
  public void GetGfxTilePos(out int x, out int y)
  {
    x = Mathf.FloorToInt(gameObject.transform.localPosition.x * level.invScale);
    y = Mathf.FloorToInt(-gameObject.transform.localPosition.y * level.invScale);
  }


  /// <summary>
  /// Only repositions; SetToCoin also reapplies the id and shows the renderer.
  /// </summary>
  public void SetAtCoin()
  {
    zIndex = Level.COIN_Z + coin.y * DEPTH_SORT_Z;
    gameObject.transform.localPosition = level.TilePosition(coin.x, coin.y, zIndex);
  }


  public virtual void SetToCoin()
  {
    SetId(coin.id);
    zIndex = Level.COIN_Z + coin.y * DEPTH_SORT_Z;
    gameObject.transform.localPosition = level.TilePosition(coin.x, coin.y, zIndex);
    renderer.enabled = true;
  }


  public void CollectMarker(AnimManager animManager, PlayerControl owner)
  {
    // Expects marker to exist; the collect effect starts at the coin's tile.
    animManager.CreateCollect(level.FxTilePosition(coin.x, coin.y), owner, "marker", false);
    level.DestroySpriteObj(marker);
    marker = null;
  }


  public void RemoveCage(AnimManager animManager)
  {
    string sprite = "cage";
    if ((coin.id & Coin.ID.LOCK) != 0)
      sprite = "lock-cage";
    animManager.CreateDebris(sprite, coin.x, coin.y);
    level.DestroySpriteObj(cage);
    cage = null;
  }

  /////////////////// movement

  public void SetMove(Move move, Player.Dir dir = Player.Dir.NONE)
  {
    this.move = move;
    // Starts from the transform's actual position, so a move that replaces an unfinished one
    // carries on from where the coin is.
    start = gameObject.transform.localPosition;
    pos = start;
    this.zIndex = Level.COIN_Z + coin.y * DEPTH_SORT_Z;
    dest = level.TilePosition(coin.x, coin.y, zIndex);

    float totalDistance = Vector3.Distance(start, dest);
    int frameDelay = 0;

    switch (move)
    {
      case Move.PLAYER_SWAP:
        ease = Easing.QuintEaseOut;
        frameDelay = MOVE_FRAMES;
        break;

      case Move.COIN_SWAP:
        ease = Easing.CubicEaseIn;
        frameDelay = MOVE_FRAMES;
        break;

      case Move.DROP:
        ease = Easing.QuadEaseOut;
        frameDelay = DROP_FRAMES;
        break;

      case Move.WRAP:
        // When the coin has just wrapped to the far edge, the start jumps to the tile just outside
        // the opposite edge so the coin slides in. Moving UP into row height-1 starts at row
        // height, one tile below the board.
        switch (dir)
        {
          case Player.Dir.UP:
            if (coin.y == (level.board.height - 1))
            {
              // wrap under
              Vector3 wrapPos = level.TilePosition(coin.x, (coin.y + 1), Level.COIN_Z + (coin.y + 1) * DEPTH_SORT_Z);
              gameObject.transform.localPosition = wrapPos;
              pos = wrapPos;
              start = wrapPos;
              totalDistance = Vector3.Distance(start, dest);
            }
            break;
          case Player.Dir.RIGHT:
            if (coin.x == 0)
            {
              // wrap to the left
              Vector3 wrapPos = level.TilePosition((coin.x - 1), coin.y, Level.COIN_Z + coin.y * DEPTH_SORT_Z);
              gameObject.transform.localPosition = wrapPos;
              pos = wrapPos;
              start = wrapPos;
              totalDistance = Vector3.Distance(start, dest);
            }
            break;
          case Player.Dir.DOWN:
            if (coin.y == 0)
            {
              // wrap above
              Vector3 wrapPos = level.TilePosition(coin.x, (coin.y - 1), Level.COIN_Z + (coin.y - 1) * DEPTH_SORT_Z);
              gameObject.transform.localPosition = wrapPos;
              pos = wrapPos;
              start = wrapPos;
              totalDistance = Vector3.Distance(start, dest);
            }
            break;
          case Player.Dir.LEFT:
            if (coin.x == (level.board.width - 1))
            {
              // wrap to the right
              Vector3 wrapPos = level.TilePosition((coin.x + 1), coin.y, Level.COIN_Z + coin.y * DEPTH_SORT_Z);
              gameObject.transform.localPosition = wrapPos;
              pos = wrapPos;
              start = wrapPos;
              totalDistance = Vector3.Distance(start, dest);
            }
            break;
        }
        ease = Easing.Linear;
        frameDelay = MOVE_FRAMES;
        break;

      case Move.HUMP:
        // A hump aims at the neighbouring tile in dir; start stays at the current position.
        switch (dir)
        {
          case Player.Dir.UP: dest = level.TilePosition(coin.x, (coin.y - 1), zIndex); break;
          case Player.Dir.RIGHT: dest = level.TilePosition((coin.x + 1), coin.y, zIndex); break;
          case Player.Dir.DOWN: dest = level.TilePosition(coin.x, (coin.y + 1), zIndex); break;
          case Player.Dir.LEFT: dest = level.TilePosition((coin.x - 1), coin.y, zIndex); break;
        }
        totalDistance = Vector3.Distance(start, dest);
        ease = Easing.Nope;
        frameDelay = MOVE_FRAMES;
        break;
    }

    // Dividing by level.scale gives the distance in tiles. A coin 2.5 tiles from its drop target
    // gets floor(2.5 × 6) = 15 steps. A distance of zero gives 0 steps, so UpdateMove reports the
    // move as done at once.
    steps = Mathf.Floor(totalDistance / level.scale * frameDelay);
    this.t = 0;
  }

  /// <summary>
  /// Places the coin one row above its tile and sets pos too, so a later DROP move slides it into
  /// place from there.
  /// </summary>
  public void InitSpawn()
  {
    // make sure coin looks right
    SetId(coin.id);

    // set where the spawn is and make it visible
    gameObject.transform.localPosition = pos = level.TilePosition(coin.x, coin.y - 1, Level.COIN_Z + (coin.y - 1) * DEPTH_SORT_Z);
    renderer.enabled = true;
  }

  /////////////////// process stuff

  public void PlayerDeath(AnimManager manager)
  {
    // Swaps in the sprite that coin.GetName(true) names.
    renderer.sprite = Lib.spriteLookup[coin.GetName(true)];
  }


  /// <summary>
  /// Destroys the object directly instead of going through killMethod, and releases the marker
  /// through level.
  /// </summary>
  public override void Kill(bool pool = true)
  {
    GameObject.Destroy(gameObject);
    if (marker)
    {
      level.DestroySpriteObj(marker);
    }
    if (debugSprite)
    {
      GameObject.Destroy(debugSprite.gameObject);
    }
  }

}
