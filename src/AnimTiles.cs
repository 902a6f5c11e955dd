/*
 * Runs one grouped board animation (player swap, wrap, hump, drop, match, special or cash-in) over
 * the coin graphics of its tiles, advanced by repeated Main calls. A manager creates it. begin
 * sets up moves, sounds and counters for the id, and Main advances the moves or the SPIN/SHATTER
 * countdown until complete is set. finish releases the tile counters and begins any chained
 * animation. Tiles carry two shared counters: locked, raised and lowered around moves and matches,
 * and animating, raised in begin or DropCoins and lowered in finish; a DROP reads animating to
 * wait until every tile it covers is free.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Match3;

// collection of tiles to be animated together
public class AnimTiles
{
    public AnimManager manager;

    /// <summary>
    /// Picks the branch taken in begin, Main and finish; each ID value has its own case in begin.
    /// </summary>
    public ID id;
    /// <summary>
    /// Frame countdown for the SPIN and SHATTER phases; begin and each shatter reset it to
    /// SPIN_DELAY or MATCH_DELAY, the Main calls that the phase lasts.
    /// </summary>
    public int count;
    /// <summary>
    /// Main sets complete once finishCount equals the number of gathered gfxs; paused starts true
    /// and begin is the only place here that clears it.
    /// </summary>
    public bool complete, paused;
    public MatchStates matchState;

    /// <summary>
    /// Passed to SpinCoin and SetMove; it stays NONE unless set before begin, so directional spins
    /// and wraps need it assigned first.
    /// </summary>
    public Player.Dir dir;
    /// <summary>
    /// Filled by GetCoinGfxs with one entry per tile, in tile order; its Count is the target Main
    /// compares finishCount against.
    /// </summary>
    public List<CoinGfx> coinGfxs;
    public List<Tile> tiles;
    /// <summary>
    /// The constructor does not create these lists. A MATCH begin iterates caged, tapped and
    /// matches, and a DROP iterates spawnTiles, so those must be assigned first. Each MATCH begin
    /// rebuilds deathTiles.
    /// </summary>
    public List<Tile> spawnTiles;
    public List<Tile> deathTiles;
    public List<Tile> tapped; // tiles that should be tapped after a match has occurred
    public List<Coin> specials;
    public List<Coin> caged;

    public List<Match3.Match> matches;

    /// <summary>
    /// The first covered tile found with animating above zero; while it is set, a DROP does not
    /// move its coins.
    /// </summary>
    public Tile waitingFor;
    /// <summary>
    /// Begun from finish, or earlier from the CASH_IN branch of Main, which then clears it.
    /// </summary>
    public AnimTiles activates; // anim that gets begun after current 
    public PlayerControl owner;
    Level level;

    public const int SPIN_DELAY = 20; // fixed steps
    public const int MATCH_DELAY = 20; // fixed steps
    /// <summary>
    /// Static, so one run of consecutive block coins is counted across every instance and every
    /// CashInShatter call, until a non-block coin resets it.
    /// </summary>
    public static int blockBonus = 0;



    /// <summary>
    /// Creates a paused, incomplete animation with no direction and an empty coinGfxs list; the
    /// other list fields stay null until assigned.
    /// </summary>
    public AnimTiles(ID id, List<Tile> tiles, AnimManager manager, Level level)
    {
        this.id = id;
        this.tiles = tiles;
        this.manager = manager;
        this.level = level;
        complete = false;
        paused = true;
        dir = Player.Dir.NONE;
        coinGfxs = new List<CoinGfx>();
    }
    
    public enum ID
    {
        PLAYER,
        WRAP,
        DROP,
        MATCH,
        SPECIAL,
        HUMP,
        CASH_IN
    }
    public enum MatchStates
    {
        SPIN,
        SHATTER
    }

    // chain another AnimTiles to play after this has finished
    public void chain(AnimTiles next)
    {
        // owner is copied at chaining time, so a later change to this owner does not reach next; a
        // second call replaces the earlier next.
        activates = next;
        next.owner = owner;
    }

    // BEGIN ================================================================

    // start the animation
    public void begin()
    {
        paused = false;

        // Every id except DROP reaches the animating increment at the end of begin, which finish
        // undoes. DROP returns early and does its increment in DropCoins after its wait.
        switch (id)
        {
            // Plain coins spin in dir and take the coin-swap path, while a coin with a
            // playerControl takes the player-swap path. LockTiles raises locked on each tile, and
            // the default branch of finish lowers it again.
            case ID.PLAYER:
                GetCoinGfxs();
                foreach (CoinGfx coinGfx in coinGfxs)
                {
                    if (coinGfx.playerControl == null)
                    {
                        coinGfx.SpinCoin(dir, false);
                        coinGfx.SetMove(CoinGfx.Move.COIN_SWAP, Player.Dir.NONE);
                    }
                    else
                    {
                        coinGfx.SetMove(CoinGfx.Move.PLAYER_SWAP, Player.Dir.NONE);
                    }
                    
                }
                LockTiles();
                SoundManager.PlaySfx("move", 0.25f);
                break;
            // SPECIAL starts directly in SHATTER with MATCH_DELAY, so Main runs a single 20-step
            // countdown for it and never calls MatchShatter.
            case ID.SPECIAL:
                GetCoinGfxs();
                foreach (CoinGfx coinGfx in coinGfxs)
                {
                    coinGfx.SpinCoin(dir, false);
                    // The coinMask-masked type is looked up in idToString to build both the
                    // animator trigger name and the sound name.
                    Coin.ID id = coinGfx.coin.id & Coin.coinMask;
                    // HACK: the nuke has a cage modifier!
                    if (coinGfx.cage != null)
                        coinGfx.RemoveCage(manager);

                    coinGfx.animator.enabled = true;
                    coinGfx.animator.SetTrigger(Coin.idToString[id] + "-special");

                    SoundManager.PlaySfx(Coin.idToString[id] + "-special", 1f);
                }
                matchState = MatchStates.SHATTER;
                count = MATCH_DELAY;
                break;
            case ID.WRAP:
                GetCoinGfxs();
                foreach (CoinGfx coinGfx in coinGfxs)
                {
                    coinGfx.SpinCoin(dir, false);
                    coinGfx.SetMove(CoinGfx.Move.WRAP, dir);
                }
                LockTiles();
                SoundManager.PlaySfx("move", 0.25f);
                break;
            case ID.HUMP:
                GetCoinGfxs();
                foreach (CoinGfx coinGfx in coinGfxs)
                    coinGfx.SetMove(CoinGfx.Move.HUMP, dir);

                SoundManager.PlaySfx("move", 0.25f);
                break;
            // Each armoured tile in the match shakes the level, collects its armour and lowers the
            // board's armour total by one.
            case ID.MATCH:
                GetCoinGfxs();
                foreach (Tile tile in tiles)
                    if( tile.armour > 0 )
                    {
                        level.Shake(0, 3);
                        level.tileGfxs[tile.n].CollectArmour(manager, owner);
                        level.board.armour--;
                    }

                foreach (Coin specCoin in caged)
                {
                    // Block coins only take a hit and a block collect. Other caged coins have the
                    // LOCK and CAGE bits removed from prevId, the id held before the match, and
                    // their graphic is set to what remains.
                    CoinGfx gfx = level.coinGfxs[specCoin.index];
                    if (specCoin.isBlock)
                    {
                        gfx.AnimHit();
                        manager.CreateCollect(level.FxTilePosition(specCoin.x, specCoin.y), owner, "block");

                    }
                    else
                    {
                        // update to remove the cage
                        Coin.ID cageId = specCoin.prevId & (Coin.ID.LOCK | Coin.ID.CAGE);
                        gfx.SetId(specCoin.prevId & ~cageId);

                        // The debris reads lock-cage when the removed bits included LOCK, and cage
                        // otherwise.
                        string spriteString = "cage";
                        if ((cageId & Coin.ID.LOCK) != 0)
                            spriteString = "lock-cage";

                        manager.CreateDebris(spriteString, specCoin.x, specCoin.y);

                        // coins that are done special move
                        if ((specCoin.coinId & (Coin.ID.GEM | Coin.ID.BOMB | Coin.ID.NUKE)) == 0)
                            gfx.SpinCoin(dir, true);

                        SoundManager.PlaySfx("cage-hit", 1f);
                    }
                }
                foreach (Tile tile in tapped)
                {
                    // Each tapped coin's animator receives the coin's current count before the hit
                    // trigger fires.
                    CoinGfx gfx = level.coinGfxs[tile.coin.index];
                    gfx.animator.SetInteger("count", tile.coin.count);
                    gfx.animator.SetTrigger("hit");
                    SoundManager.PlaySfx("die-hit", 1f);
                }

                foreach (CoinGfx coinGfx in coinGfxs)
                {
                    // Bombs and nukes hide their own graphic and play on a temporary coin prefab.
                    // A WaitDestroyObj removes that prefab after SPIN_DELAY, the same length as
                    // the SPIN countdown started below.
                    if ((coinGfx.coin.id & Coin.ID.BOMB) != 0)
                    {
                        coinGfx.renderer.enabled = false;
                        
                        GameObject obj = level.CreatePrefabAt(level.coinPrefab, coinGfx.coin.x, coinGfx.coin.y, Level.COIN_Z);
                        WaitDestroyObj wdo = obj.AddComponent<WaitDestroyObj>();
                        wdo.SetDelay(SPIN_DELAY);

                        Animator animator = obj.GetComponent<Animator>();
                        
                        animator.SetTrigger("bomb");
                        animator.SetTrigger("hit");

                        SoundManager.PlaySfx("bomb-hit", 1f);
                        level.Shake(0, 8);
                    }
                    else if ((coinGfx.coin.id & Coin.ID.NUKE) != 0)
                    {
                        coinGfx.renderer.enabled = false;
                        
                        GameObject obj = level.CreatePrefabAt(level.coinPrefab, coinGfx.coin.x, coinGfx.coin.y, Level.COIN_Z);
                        WaitDestroyObj wdo = obj.AddComponent<WaitDestroyObj>();
                        wdo.SetDelay(SPIN_DELAY);

                        Animator animator = obj.GetComponent<Animator>();
                        
                        animator.SetTrigger("nuke");
                        animator.SetTrigger("hit");
                        
                        SoundManager.PlaySfx("nuke-hit", 1f);
                        level.Shake(0, 8);
                    }
                    else if( (coinGfx.coin.id & Coin.ID.GEM) != 0 )
                    {
                        coinGfx.animator.SetTrigger("hit");
                        level.board.gems++;
                    }
                    else if ((coinGfx.coin.id & Coin.ID.DIE) != 0)
                    {
                        coinGfx.animator.SetTrigger("death");
                        SoundManager.PlaySfx("die-hit", 1f);
                    }
                    else if ((coinGfx.coin.id & Coin.ID.SLOTS) != 0)
                    {
                        SoundManager.PlaySfx("match-spin", 2f);
                    }
                    else
                    {
                        coinGfx.SpinCoin(dir, true);
                        SoundManager.PlaySfx("match-spin", 2f);
                    }
                    // Markers are collected on top of whichever type branch above ran, and each
                    // one lowers the board's marker total.
                    if( (coinGfx.coin.id & Coin.ID.MARKER) != 0 )
                    {
                        coinGfx.CollectMarker(manager, owner);
                        level.board.markers--;
                    }
                }

                // Skull coins in matches not made of bombs or nukes, and not caged before the
                // match, are put into death and remembered, so finish can call UnDeath on the same
                // tiles.
                deathTiles = new List<Tile>();
                foreach (Match3.Match match in matches)
                    // bombs and nukes destroy everything
                    if ((match.coinId & (Coin.ID.BOMB | Coin.ID.NUKE)) == 0 )
                        foreach (Tile tile in match.tiles)
                            if (tile.coin != null &&
                                (tile.coin.coinId & Coin.ID.SKULL) != 0 &&
                                (tile.coin.prevId & Coin.ID.CAGE) == 0)
                            {
                                // death coin here!
                                tile.Death();
                                deathTiles.Add(tile);
                            }

                if( deathTiles.Count > 0 )
                    SoundManager.PlaySfx("skull-death", 1f);

                // MATCH then runs SPIN for SPIN_DELAY steps, calls MatchShatter, and runs SHATTER
                // for MATCH_DELAY steps. With both set to 20, complete is set on the 40th Main
                // call.
                matchState = MatchStates.SPIN;
                count = SPIN_DELAY;
                break;
            case ID.DROP:
                // If no covered tile is animating, the drop starts at once; otherwise Main keeps
                // polling waitingFor.
                GetWaitingFor();
                if (waitingFor == null)
                    DropCoins();
                return; // don't want the tiles to have this anim appended, since it may be reset (dropping to next turn)
            // Each tile's coin is dereferenced without a null check, so every tile here needs a
            // coin. Unlike MATCH, the cage bit is removed from the coin's current id rather than
            // from prevId.
            case ID.CASH_IN:
                GetCoinGfxs();

                // animate specials first
                foreach (Tile tile in tiles)
                {
                    if (tile.armour > 0)
                    {
                        level.Shake(0, 3);
                        level.tileGfxs[tile.n].CollectArmour(manager, owner);
                        level.board.armour--;
                    }

                    Coin coin = tile.coin;
                    if ((coin.id & Coin.ID.CAGE) != 0)
                    {
                        // update to remove the cage
                        CoinGfx gfx = level.coinGfxs[coin.index];
                        gfx.SetId(coin.id & ~Coin.ID.CAGE);

                        string spriteString = "cage";

                        manager.CreateDebris(spriteString, coin.x, coin.y);

                        SoundManager.PlaySfx("cage-hit", 0.5f);
                    }
                    else if ((coin.id & Coin.ID.DIE) != 0)
                    {
                        CoinGfx gfx = level.coinGfxs[tile.coin.index];
                        gfx.animator.SetInteger("count", 0);
                        gfx.animator.SetTrigger("hit");

                        SoundManager.PlaySfx("die-hit", 0.5f);
                    }
                }

                // play sounds and animation for special coins
                foreach (CoinGfx coinGfx in coinGfxs)
                {
                    if ((coinGfx.coin.id & Coin.ID.BOMB) != 0)
                    {
                        coinGfx.renderer.enabled = false;

                        GameObject obj = level.CreatePrefabAt(level.coinPrefab, coinGfx.coin.x, coinGfx.coin.y, Level.COIN_Z);
                        WaitDestroyObj wdo = obj.AddComponent<WaitDestroyObj>();
                        wdo.SetDelay(SPIN_DELAY);

                        Animator animator = obj.GetComponent<Animator>();

                        animator.SetTrigger("bomb");
                        animator.SetTrigger("hit");

                        SoundManager.PlaySfx("bomb-hit", 0.5f);
                        level.Shake(0, 8);
                    }
                    else if ((coinGfx.coin.id & Coin.ID.NUKE) != 0)
                    {
                        coinGfx.renderer.enabled = false;

                        GameObject obj = level.CreatePrefabAt(level.coinPrefab, coinGfx.coin.x, coinGfx.coin.y, Level.COIN_Z);
                        WaitDestroyObj wdo = obj.AddComponent<WaitDestroyObj>();
                        wdo.SetDelay(SPIN_DELAY);

                        Animator animator = obj.GetComponent<Animator>();

                        animator.SetTrigger("nuke");
                        animator.SetTrigger("hit");

                        SoundManager.PlaySfx("nuke-hit", 0.5f);
                        level.Shake(0, 8);
                    }
                    else if ((coinGfx.coin.id & Coin.ID.GEM) != 0)
                    {
                        coinGfx.animator.SetTrigger("hit");
                        level.board.gems++;
                    }
                    else if ((coinGfx.coin.id & Coin.ID.DIE) != 0)
                    {
                        coinGfx.animator.SetTrigger("death");
                        SoundManager.PlaySfx("die-hit", 0.5f);
                    }
                    else if ((coinGfx.coin.id & Coin.ID.SLOTS) != 0)
                    {
                        SoundManager.PlaySfx("match-spin", 1f);
                    }
                    else if((coinGfx.coin.id & Coin.ID.BLOCK) != 0)
                    {
                        coinGfx.animator.SetTrigger("hit");
                    }
                    else
                    {
                        coinGfx.SpinCoin(dir, true);
                    }
                    if ((coinGfx.coin.id & Coin.ID.MARKER) != 0)
                    {
                        coinGfx.CollectMarker(manager, owner);
                        level.board.markers--;
                    }
                }

                // Same two-phase countdown as MATCH, but Main calls CashInShatter when SPIN ends
                // and also begins the chained animation then.
                matchState = MatchStates.SPIN;
                count = SPIN_DELAY;
                break;
        }

        // HACK: see RemoveCoins
        tiles.ForEach(t => { t.animating++; });
    }

    // notify other tiles to be dealt with afterwards
    public void finish()
    {
        // MATCH skips MatchUnlockTiles when the objective includes LOCK_TILES, and CASH_IN lowers
        // no locked counters. Every other id lowers locked once per tile, which undoes the
        // LockTiles done by a PLAYER or WRAP begin.
        switch(id)
        {
            case ID.MATCH:
                if( (level.boardInit.objective & BoardData.Objective.LOCK_TILES) == 0 )
                    MatchUnlockTiles();

                foreach(Tile tile in deathTiles)
                    tile.UnDeath();

                break;
            case ID.CASH_IN:
                break;
            default:
                UnlockTiles();
                break;
        }

        // Logs any tile whose animating is already zero before it is lowered below.
        foreach (Tile tile in tiles)
            if(tile.animating == 0)
                Debug.Log("ERROR! =========== " + id + " " + level.frameCount);

        tiles.ForEach(t => { t.animating--; });

        // The chained animation begins only after this one's animating counts are lowered, so a
        // chained DROP scanning those counts no longer sees these tiles as busy.
        if (activates != null)
            activates.begin();
    }

    

    // MAIN  ===============================================================================

    public void Main()
    {
        // finishCount stays -1 unless a branch sets it. Since -1 never equals a list Count,
        // waiting steps and mid-countdown steps never complete.
        int finishCount = -1;
        switch(id)
        {
            // Move ids complete only on a call where every gfx is counted by MoveCoins. With no
            // gfxs, MoveCoins returns 0 and the first call completes.
            case ID.PLAYER:
                finishCount = MoveCoins();
                break;
            case ID.WRAP:
                finishCount = MoveCoins();
                break;
            case ID.HUMP:
                finishCount = MoveCoins();
                break;
            case ID.SPECIAL:
            case ID.MATCH:
                switch( matchState )
                {
                    case MatchStates.SPIN:
                        count--;
                        if( count <= 0 )
                        {
                            matchState = MatchStates.SHATTER;
                            MatchShatter();
                        }
                        break;
                    case MatchStates.SHATTER:
                        count--;
                        if (count <= 0)
                            finishCount = coinGfxs.Count;
                        break;
                }
                break;
            case ID.CASH_IN:
                switch (matchState)
                {
                    case MatchStates.SPIN:
                        count--;
                        if (count <= 0)
                        {
                            matchState = MatchStates.SHATTER;
                            CashInShatter();

                            // Begins the chained animation at the moment of shatter rather than in
                            // finish, and clears activates so finish does not begin it a second
                            // time.
                            if (activates != null)
                            {
                                activates.begin();
                                activates = null;
                            }
                        }
                        break;
                    case MatchStates.SHATTER:
                        count--;
                        if (count <= 0)
                            finishCount = coinGfxs.Count;
                        break;
                }
                break;
            case ID.DROP:

                // Each step checks only the remembered tile. Once its animating reaches zero the
                // tiles are rescanned, so the drop starts on the first step where no covered tile
                // is animating.
                if (waitingFor != null) // wait until all animating tiles are ready to drop
                {
                    finishCount = -1;
                    if( waitingFor.animating == 0 )
                    {
                        GetWaitingFor();
                        if( waitingFor == null )
                            DropCoins();
                    }
                }
                else
                    finishCount = MoveCoins();
                break;
        }

        // completed
        if (finishCount == coinGfxs.Count)
        {
            complete = true;
        }
    }

    /// <summary>
    /// Appends and never clears, so a second call would list each gfx twice and change the Count
    /// that completion compares with. Every tile must hold a coin.
    /// </summary>
    void GetCoinGfxs()
    {
        foreach (Tile tile in tiles)
        {
            coinGfxs.Add(level.coinGfxs[tile.coin.index]);
        }
    }

    void GetWaitingFor()
    {
        waitingFor = null;
        foreach (Tile tile in tiles)
        {
            if (tile.animating > 0)
            {
                waitingFor = tile;
                break;
            }
        }
    }

    

    /// <summary>
    /// A gfx with moveDelay left spends the step counting it down and is not counted. Otherwise
    /// UpdateMove runs, and a true result counts it. Main compares the returned total with
    /// coinGfxs.Count.
    /// </summary>
    public int MoveCoins()
    {
        int updatedCount = 0;
        foreach (CoinGfx coinGfx in coinGfxs)
        {
            if (coinGfx.moveDelay > 0 )
                coinGfx.moveDelay--;
            else if( coinGfx.UpdateMove() )
            {
                updatedCount++;
                // Only a coin whose id is exactly BLOCK, with no other bits set, can stamp armour,
                // and only when its tile graphic's AddArmour returns true.
                if (coinGfx.coin.id == Coin.ID.BLOCK && manager.level.tileGfxs[coinGfx.coin.n].AddArmour())
                {
                    coinGfx.animator.SetTrigger("hit");
                    SoundManager.PlaySfx("armour-stamp", 1f);
                }
            }
        }
        return updatedCount;
    }

    public void SnapCoins()
    {
        coinGfxs.ForEach(x => { x.Finish(); });
    }

    public void LockTiles()
    {
        foreach (Tile tile in tiles)
            tile.locked++;  
    }

    public void UnlockTiles()
    {
        foreach (Tile tile in tiles)
            tile.locked--;
    }

    /// <summary>
    /// Raises locked on the match tiles, on the tapped tiles and on the tiles under each special
    /// and caged coin. MatchUnlockTiles lowers the same set, so these four lists must not change in
    /// between.
    /// </summary>
    public void MatchLockTiles()
    {
        foreach (Tile tile in tiles)
            tile.locked++;

        foreach (Tile tile in tapped)
            tile.locked++;

        foreach (Coin specCoin in specials)
        {
            Tile tile = level.board.tiles[specCoin.n];
            tile.locked++;
        }

        foreach (Coin specCoin in caged)
        {
            Tile tile = level.board.tiles[specCoin.n];
            tile.locked++;
        }
    }

    /// <summary>
    /// Besides unlocking, copies id into prevId for the specials and caged coins. A MATCH begin
    /// reads caged coins' prevId for their cage bits, so this copy has to come after that read.
    /// </summary>
    public void MatchUnlockTiles()
    {
        foreach (Tile tile in tiles)
            tile.locked--;

        foreach (Tile tile in tapped)
            tile.locked--;

        foreach (Coin specCoin in specials)
        {
            Tile tile = level.board.tiles[specCoin.n];
            tile.locked--;
            specCoin.prevId = specCoin.id;
        }

        foreach (Coin specCoin in caged)
        {
            Tile tile = level.board.tiles[specCoin.n];
            tile.locked--;
            specCoin.prevId = specCoin.id;
        }
    }

    /// <summary>
    /// Turns each matched gfx into collect and debris effects by type, then blanks and hides it.
    /// Specials are restored and played only after that clear. Resetting count at the end makes the
    /// SHATTER phase last MATCH_DELAY steps.
    /// </summary>
    public void MatchShatter()
    {
        BoardData.Objective objective = level.board.data.objective;
        foreach (CoinGfx coinGfx in coinGfxs)
        {
            Coin.ID gfxId = coinGfx.coin.id & Coin.coinMask;
            string sprite = "coin";
            if (gfxId == Coin.ID.SKULL)
                sprite = "skull";
            else if (gfxId == Coin.ID.GLASS)
                sprite = "glass";

            switch (gfxId)
            {
                case Coin.ID.NUKE:
                case Coin.ID.BOMB:
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    break;
                case Coin.ID.GEM:
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "gem");
                    if ((objective & BoardData.Objective.POKER) != 0)
                        manager.CreateCard(Coin.ID.GEM, level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner);
                    break;
                case Coin.ID.DIE:
                    // The loop runs h from 0 to 6, so a die yields seven coin collects.
                    for (int h = 0; h <= 6; ++h)
                        manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);
                    SoundManager.PlaySfx("cage-hit", 1f);
                    break;
                default: 
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, sprite);
                    manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);
                    break;
            }
            coinGfx.SetId(Coin.ID.NONE);
            coinGfx.renderer.enabled = false;
        }

        // play the specials after everything else is cleared
        foreach (Coin spec in specials)
        {
            CoinGfx gfx = level.coinGfxs[spec.index];
            Coin.ID id = spec.id & Coin.coinMask;

            // seems to be just the nukes left
            gfx.SetId(spec.id);
            gfx.animator.SetTrigger(Coin.idToString[id] + "-special");

            SoundManager.PlaySfx(Coin.idToString[id] + "-special", 1f);
            
        }

        if ((objective & BoardData.Objective.POKER) != 0)
        {
            foreach (Match3.Match match in matches)
            {
                // On poker boards, each match yields one card, placed at a randomly chosen tile of
                // that match.
                Tile tile = match.tiles[XorRandom.GetInt(match.tiles.Count)];
                manager.CreateCard(match.coinId, level.FxTilePosition(tile.x, tile.y), owner);
            }
        }

        // Any player whose coin sits on a tile with death above zero has its energy set to 1.
        foreach (PlayerControl player in level.playerControls)
            if (level.board.tiles[player.player.coin.n].death > 0)
                player.SetEnergy(1);
            

        level.Shake(0, 3);
        count = MATCH_DELAY;
    }

    /// <summary>
    /// Works like MatchShatter but scores for cash-in. A PLAYER coin yields owner.energy + 1 coin
    /// collects, since the loop includes both ends. Block coins, alone or combined with colour
    /// bits, yield 11 + blockBonus armour collects.
    /// </summary>
    public void CashInShatter()
    {
        foreach (CoinGfx coinGfx in coinGfxs)
        {
            Coin.ID gfxId = coinGfx.coin.id & Coin.coinMask;

            // reset block bonus if no block in this group
            if ((gfxId & Coin.ID.BLOCK) == 0)
                blockBonus = 0;

            switch (gfxId)
            {
                case Coin.ID.NUKE:
                case Coin.ID.BOMB:
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    break;
                case Coin.ID.GEM:
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "gem");
                    break;
                case Coin.ID.DIE:
                    for (int h = 0; h <= 6; ++h)
                        manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);
                    SoundManager.PlaySfx("cage-hit", 1f);
                    break;
                case Coin.ID.PLAYER:
                    for (int player = 0; player <= owner.energy; ++player)
                        manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    manager.CreateDebris(Coin.idToString[Coin.ID.DIE], coinGfx.coin.x, coinGfx.coin.y);
                    SoundManager.PlaySfx("cage-hit", 1f);
                    break;
                case (Coin.ID.RED | Coin.ID.PINK | Coin.ID.YELLOW | Coin.ID.ORANGE | Coin.ID.CYAN | Coin.ID.BLUE | Coin.ID.BLOCK):
                case (Coin.ID.BLOCK | Coin.ID.RED):
                case (Coin.ID.BLOCK | Coin.ID.BLUE):
                case (Coin.ID.BLOCK | Coin.ID.YELLOW):
                case (Coin.ID.BLOCK | Coin.ID.CYAN):
                case (Coin.ID.BLOCK | Coin.ID.PINK):
                case (Coin.ID.BLOCK | Coin.ID.ORANGE):
                case Coin.ID.BLOCK:
                    for (int h = 0; h <= (10 + blockBonus); ++h)
                        manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "armour");
                    // A plain block leaves cage debris, while a coloured block leaves two pieces
                    // of its own debris.
                    if (gfxId == Coin.ID.BLOCK)
                        manager.CreateDebris("cage", coinGfx.coin.x, coinGfx.coin.y);
                    else
                    {
                        manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);
                        manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);

                    }
                    SoundManager.PlaySfx("cage-hit", 1f);
                    blockBonus++;
                    break;
                default:
                    manager.CreateCollect(level.FxTilePosition(coinGfx.coin.x, coinGfx.coin.y), owner, "coin");
                    manager.CreateDebris(Coin.idToString[gfxId], coinGfx.coin.x, coinGfx.coin.y);
                    break;
            }
            coinGfx.SetId(Coin.ID.NONE);
            coinGfx.renderer.enabled = false;
        }

        level.Shake(0, 3);
        count = MATCH_DELAY;
    }

    

    public void DropCoins()
    {
        GetCoinGfxs();
        // The spawned coins' gfxs are captured from spawnTiles before level.board.DropCoins runs.
        // After it runs, each spawned coin's n is read to find its tile.
        List<CoinGfx> spawnGfxs = new List<CoinGfx>();
        spawnTiles.ForEach(tile => { spawnGfxs.Add(tile.coin.gfx); });

        level.board.DropCoins(tiles, spawnTiles);

        int dropped = 0;
        foreach (CoinGfx coinGfx in spawnGfxs)
        {
            Tile tile = level.board.tiles[coinGfx.coin.n];
            // The loop walks from the spawned coin's tile along the inlet chain. The gfx is placed
            // at y - 1 of the tile that has no inlet, and every later coin on the chain gets 6
            // more steps of moveDelay. With three spawned coins landing on tiles A, B and C, where
            // C has no inlet, A's walk adds 6 to B and to C, and B's walk adds 6 to C, so the
            // three start after 0, 6 and 12 steps.
            while (tile != null)
            {
                if (tile.inlet == null)
                {
                    coinGfx.gameObject.transform.localPosition = level.TilePosition(tile.x, tile.y - 1, Level.COIN_Z);
                    coinGfx.gameObject.GetComponent<Renderer>().enabled = true;
                    coinGfx.SetId(coinGfx.coin.id);
                    dropped++;
                }
                tile = tile.inlet;
                if (tile != null )
                {
                    CoinGfx gfx = level.coinGfxs[tile.coin.index];
                    gfx.moveDelay += 6;
                }
            }
        }

        // need to lock all tiles being affected, not just dropping ones
        tiles.ForEach(t => { t.animating++; });
        // Every gfx gathered from tiles then takes the DROP move, and MoveCoins holds each one
        // back while its moveDelay lasts.
        coinGfxs.ForEach(c => { c.SetMove(CoinGfx.Move.DROP, Player.Dir.NONE); });
    }

    public virtual void Kill(bool pool = true) { }
}
