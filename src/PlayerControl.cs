/*
 * Turns raw input into one player's moves on the board and drives the animations that follow. The
 * static half polls the keyboard, axes and mouse or touch swipes each frame, storing one Dir per
 * player in inputs. An instance's CheckInput then reads its input field, moves the player,
 * resolves any match and chains the move, match and drop animations. On TIME_ENERGY boards energy
 * falls by one per move, and the player dies at zero. UpdatePathBoard runs the background path
 * search only while the player is idle and nothing is animating.
 */
using System.Collections.Generic;
using UnityEngine;

using Match3;

public class PlayerControl
{
    /// <summary>
    /// Key scheme per player; ALL also takes the input axes and swipes.
    /// </summary>
    public enum InputType { WASD, IJKL, CURSOR, ALL }

    /// <summary>
    /// World distance a drag must cover before its direction is fixed.
    /// </summary>
    public static float SWIPE_TOLERANCE = 5;

    public Level level;
    public Player player;
    public CoinGfx coinGfx;
    /// <summary>
    /// Direction polled this frame. A combined value such as UP|LEFT is not treated as a move.
    /// </summary>
    public Player.Dir input;
    public int energy;
    public bool dead;
    public ScorePanel scorePanel;
    public InputType inputType;
    public HandGfx.Rank lastRank;
    public Player.Dir activeDir;
    /// <summary>
    /// Direction in which a failed move's bump animation has already played, so holding that
    /// direction doesn't replay it.
    /// </summary>
    public Player.Dir humpDir;
    public AnimTiles moveGroup;
    public PathBoardGfx pathBoardGfx;
    /// <summary>
    /// Set once a move is taken, so the next move needs the input released first unless autoRun is
    /// on.
    /// </summary>
    public bool waitTillNoInput;

    public PlayerControl( Player player, CoinGfx coinGfx, ScorePanel scorePanel, Level level )
    {
        this.player = player;
        this.scorePanel = scorePanel;
        this.level = level;
        
        input = Player.Dir.NONE;
        // Energy starts full at ENERGY_TOTAL, which is 6.
        energy = ENERGY_TOTAL;

        scorePanel.SetPlayer( this );
        AssignCoinGfx( coinGfx );

        pathBoardGfx = new PathBoardGfx( level.pathBoard, level.pathButton, level );

        // autoRun is static, so one stored setting applies to every player.
        autoRun = PlayerPrefs.GetInt( "autoRun", 0 ) == 1;
    }

    public static void ToggleAutoRun()
    {
        autoRun = !autoRun;
        PlayerPrefs.SetInt( "autoRun", autoRun ? 1 : 0 );
    }

    public void AssignCoinGfx( CoinGfx coinGfx )
    {
        // The previous coin graphic is unhooked and returned to the coin layer before the new one
        // takes the player layer.
        if( this.coinGfx != null )
        {
            this.coinGfx.zIndex = Level.COIN_Z;
            this.coinGfx.playerControl = null;
        }

        this.coinGfx = coinGfx;
        coinGfx.playerControl = this;
        coinGfx.zIndex = Level.PLAYER_Z;

        coinGfx.SetToCoin();
    }

    public void Death()
    {
        // Repeated calls play the death only once.
        if( dead ) return;

        dead = true;

        coinGfx.PlayerDeath( level.animManager );
    }

    public void UpdatePathBoard()
    {
        // Any input or running animation cancels the search, so it restarts later from the board
        // as it then stands.
        if( input == Player.Dir.NONE && level.animManager.groups.Count == 0 )
        {
            switch( level.pathBoard.state )
            {
                case PathBoard.State.WAIT:
                    level.pathBoard.StartSearch( level.board, energy );
                    // A fresh search runs its first steps in the same call.
                    goto case PathBoard.State.SEARCH;
                case PathBoard.State.SEARCH:
                    // At most two SearchStep calls run per frame. Each tries one direction from
                    // one node, so a search is spread over many frames.
                    for( int n = 0; n < 2; n++ ) if( level.pathBoard.SearchStep() ) break;
                    break;
                case PathBoard.State.COMPLETE:
                    break;
            }
        }
        else level.pathBoard.Clear();

        pathBoardGfx.Update();
    }

    public void CheckInput()
    {
        bool inputOn = false;

        if( input == Player.Dir.NONE )
        {
            activeDir = Player.Dir.NONE;
            humpDir = Player.Dir.NONE;

            waitTillNoInput = false;

            // While idle, with nothing animating, energy left and the first score panel allowing
            // it, the level is backed up to prefs.
            if( level.animManager.groups.Count == 0 && energy > 0 && level.scorePanels[ 0 ].CanSave() )
                level.BackupToPrefs();
        }
        else
        if( input == Player.Dir.LEFT ||
            input == Player.Dir.RIGHT ||
            input == Player.Dir.UP ||
            input == Player.Dir.DOWN )
        {
            inputOn = true;

            // A change of direction clears humpDir, so the bump for the new direction can play.
            if( humpDir != input ) humpDir = Player.Dir.NONE;

            level.madeABackup = false;
        }

        // Nothing more happens while this player's last move is still animating, though the input
        // state above is still updated.
        if( moveGroup != null && !moveGroup.complete ) return;

        moveGroup = null;

        level.UpdateReach( this );

        activeDir = Player.Dir.NONE;

        // The player can't act while its tile is locked, for example by a nearby Death.
        if( level.board.tiles[ player.coin.n ].locked > 0 ) return;

        BoardData.Objective objective = level.board.data.objective;

        if( dead ) return;

        if( energy <= 0 )
        {
            Death(); return;
        }

        // Without autoRun, a held direction moves only once. With it, the move repeats each time
        // the previous animation completes.
        if( !autoRun )
        {
            if( waitTillNoInput ) return;
        }

        int oldN = player.coin.n;

        if( inputOn )
        {
            waitTillNoInput = true;

            if(( objective & BoardData.Objective.LOCK_TILES ) != 0 )
            {
                level.board.data.SaveStateFromBoard( level.board );
            }

            // Saved for Z's undo, which pops the newest backup.
            level.board.data.SaveStateFromBoard( level.board );
            level.board.BackupState();

            player.Move( input );
            activeDir = input;

            // The move may have failed because another player's coin is in the way while that
            // player still has a move group. In that case its animation is finished at once and
            // this move is tried again.
            if( player.coin.n == oldN && level.board.players.Count > 0 )
            {
                Tile tile = player.targetTile( input );

                if( tile != null && ( tile.coin.coinId & Coin.ID.PLAYER ) != 0 )
                {
                    foreach( PlayerControl other in level.playerControls )
                    {
                        if( other.player.coin == tile.coin )
                        {
                            if( other.moveGroup != null )
                            {
                                level.animManager.FinishMoveGroup( other.moveGroup );
                                other.moveGroup = null;

                                player.Move( input );
                            }

                            break;
                        }
                    }
                }
            }

            if( player.coin.n != oldN )
            {
                if(( objective & BoardData.Objective.TIME_ENERGY ) != 0 )
                {
                    SetEnergy( energy - 1 );
                }

                // The opposite of the input direction, passed to the swap and match animations.
                Player.Dir flippedDir = Player.flipDir[ input ];

                if( player.wrap != Player.Dir.NONE )
                {
                    // A wrap uses its own animation; a plain swap animates the new and old tiles
                    // together.
                    moveGroup = level.animManager.CoinWrap( player.coin.n, input, this );
                }
                else
                {
                    moveGroup = level.animManager.PlayerSwap( level.board.tiles[ player.coin.n ],
                                                              level.board.tiles[ oldN ],
                                                              flippedDir,
                                                              this );
                }

                if( level.board.CheckMatch() )
                {
                    List<Coin> specials = new List<Coin>();
                    List<Tile> spawnTiles = new List<Tile>();
                    List<Coin> caged = new List<Coin>();
                    List<Tile> tapped = new List<Tile>();

                    // The returned flag grants the time bonus below. The matches list is copied,
                    // so later changes to board.matches don't alter what the animation receives.
                    bool timeBonus = level.board.ResolveMatch( spawnTiles, specials, caged, tapped );
                    AnimTiles matchGroup = level.animManager.MatchAnim(
                        spawnTiles, specials, caged, tapped, new List<Match>( level.board.matches ), flippedDir, this );

                    moveGroup.chain( matchGroup );

                    // Refill drops run only on boards without the LOCK_TILES objective.
                    if(( objective & BoardData.Objective.LOCK_TILES ) == 0 )
                    {
                        List<Tile> inletPaths = level.board.GetInletPaths( spawnTiles );
                        AnimTiles dropGroup = level.animManager.CoinDrop( inletPaths, spawnTiles );
                        matchGroup.chain( dropGroup );
                    }

                    if( timeBonus && ( objective & BoardData.Objective.TIME_ENERGY ) != 0 )
                    {
                        // A time bonus refills energy to ENERGY_TOTAL.
                        SetEnergy( ENERGY_TOTAL );

                        SoundManager.PlaySfx( "energy", 2 );
                    }
                }

                // The swapped mark lasts only through this match resolution, where it steers which
                // coin becomes special. After a wrap, swapLock was not set by this move, so it is
                // left alone.
                if( player.wrap == Player.Dir.NONE ) player.swapLock.coin.swapped = false;

                // The whole chain is built first and then started from the move group.
                moveGroup.begin();
            }
            else
            {
                // A blocked move plays one bump animation per held direction.
                if( humpDir == Player.Dir.NONE )
                {
                    moveGroup = level.animManager.PlayerHump( level.board.tiles[ player.coin.n ], input );
                    moveGroup.begin();

                    humpDir = input;
                }
            }
        }
    }

    public void SetEnergy( int n )
    {
        energy = n;

        // The coin graphic's animator receives the new count and a trigger to show it.
        coinGfx.animator.SetInteger( "count", energy );
        coinGfx.animator.SetTrigger( "player" );
    }

    public const int ENERGY_TOTAL = 6;

    public static bool autoRun;

    public static bool mouseDown;
    public static Vector3 mousePos;
    public static Vector3 mouseDownPos;
    public static Vector3 mouseV;
    public static Player.Dir swipeDir;
    public static int total;
    public static Player.Dir[] inputs;
    public static InputType[] inputTypes;

    public static bool touchDevice;

    /// <summary>
    /// One player gets every input source. Two or three players split arrow keys, WASD and IJKL, in
    /// that order. Any other total leaves inputTypes as it was.
    /// </summary>
    public static void InitInputs( int _total )
    {
        total = _total;

        if( total == 1 )
        {
            inputTypes = new InputType[] { InputType.ALL };
        } else
        if( total == 2)
        {
            inputTypes = new InputType[] { InputType.CURSOR, InputType.WASD };
        } else
        if( total == 3)
        {
            inputTypes = new InputType[] { InputType.CURSOR, InputType.WASD, InputType.IJKL };
        }

        // inputs is rebuilt, so every entry starts as NONE.
        inputs = new Player.Dir[ total ];
    }

    public static void LoadInputs( Level level )
    {
        Player.Dir input;

        for( int n = 0; n < total; n++ )
        {
            // Flags are ORed together, so two held keys give a combined value such as UP|RIGHT,
            // which CheckInput does not treat as a move.
            input = Player.Dir.NONE;

            switch( inputTypes[ n ] )
            {
                case InputType.ALL:

                    float h = Input.GetAxisRaw( "Horizontal" );
                    float v = Input.GetAxisRaw( "Vertical" );

                    if( h < 0 ) input |= Player.Dir.LEFT;
                    if( h > 0 ) input |= Player.Dir.RIGHT;
                    if( v < 0 ) input |= Player.Dir.DOWN;
                    if( v > 0 ) input |= Player.Dir.UP;

                    // While a drag is held, the swipe direction replaces the axis value, even
                    // while it is still NONE.
                    LoadSwipe( ref input, level );

                    break;
                case InputType.WASD:

                    if( Input.GetKey( KeyCode.W ) ) input |= Player.Dir.UP;
                    if( Input.GetKey( KeyCode.D ) ) input |= Player.Dir.RIGHT;
                    if( Input.GetKey( KeyCode.S ) ) input |= Player.Dir.DOWN;
                    if( Input.GetKey( KeyCode.A ) ) input |= Player.Dir.LEFT;
                    
                    break;
                case InputType.IJKL:

                    if( Input.GetKey( KeyCode.I ) ) input |= Player.Dir.UP;
                    if( Input.GetKey( KeyCode.L ) ) input |= Player.Dir.RIGHT;
                    if( Input.GetKey( KeyCode.K ) ) input |= Player.Dir.DOWN;
                    if( Input.GetKey( KeyCode.J ) ) input |= Player.Dir.LEFT;

                    break;
                case InputType.CURSOR:

                    if( Input.GetKey( KeyCode.UpArrow ) ) input |= Player.Dir.UP;
                    if( Input.GetKey( KeyCode.RightArrow ) ) input |= Player.Dir.RIGHT;
                    if( Input.GetKey( KeyCode.DownArrow ) ) input |= Player.Dir.DOWN;
                    if( Input.GetKey( KeyCode.LeftArrow ) ) input |= Player.Dir.LEFT;

                    break;
            }

            inputs[ n ] = input;
        }
    }

    public static void CancelSwipe()
    {
        mouseDown = false;
        swipeDir = Player.Dir.NONE;
        mouseV = new Vector3();
    }

    public static void LoadSwipe( ref Player.Dir input, Level level )
    {
        if( !touchDevice )
        {
            // Until a touch is seen, the mouse position is tracked every frame.
            mousePos = level.cam.GetComponent<Camera>().ScreenToWorldPoint( Input.mousePosition );
        }

        if( Input.touchCount > 0 )
        {
            // Once any touch occurs, touchDevice stays set and positions come only from touches.
            touchDevice = true;

            if( Input.touches[ 0 ].phase == TouchPhase.Began )
            {
                mouseDownPos = level.cam.GetComponent<Camera>().ScreenToWorldPoint(
                    new Vector3( Input.touches[ 0 ].position.x, Input.touches[ 0 ].position.y ) );
                mouseDown = true;
            }

            mousePos = level.cam.GetComponent<Camera>().ScreenToWorldPoint(
                new Vector3( Input.touches[ 0 ].position.x, Input.touches[ 0 ].position.y ) );
        }

        if( !touchDevice && Input.GetMouseButtonDown( 0 ) )
        {
            mouseDownPos = mousePos;
            mouseDown = true;
        }

        // Drags within 8 units of the top or bottom of the view are cancelled, their locked
        // direction with them, so they don't trigger moves.
        if( mousePos.y < -( CamCtrl.HALF_HEIGHT - 8 ) || mousePos.y > ( CamCtrl.HALF_HEIGHT - 8 ) )
            CancelSwipe();

        if( mouseDown )
        {
            // The direction is fixed once per drag, the first time the drag exceeds
            // SWIPE_TOLERANCE. The larger axis wins, and ties go vertical; e.g. a drag of (6, -2)
            // has length about 6.3, above 5, and gives RIGHT.
            if( swipeDir == Player.Dir.NONE )
            {
                mouseV = mousePos - mouseDownPos;

                if( mouseV.magnitude > SWIPE_TOLERANCE )
                {
                    if( Mathf.Abs( mouseV.x ) > Mathf.Abs( mouseV.y ) )
                    {
                        if( mouseV.x < 0 ) swipeDir = Player.Dir.LEFT;
                        if( mouseV.x > 0 ) swipeDir = Player.Dir.RIGHT;
                    }
                    else
                    {
                        if( mouseV.y < 0 ) swipeDir = Player.Dir.DOWN;
                        if( mouseV.y > 0 ) swipeDir = Player.Dir.UP;
                    }
                }
            }

            // The fixed direction is reported every frame until release, so a held swipe acts like
            // a held key.
            input = swipeDir;
        }

        if( mouseDown )
        {
            // Releasing ends the drag and clears its direction.
            if( ( touchDevice && Input.touchCount == 0 ) || !Input.GetMouseButton( 0 ) )
            {
                swipeDir = Player.Dir.NONE;
                mouseDown = false;
            }
        }
    }

    /// <summary>
    /// Colours for the first six players; any other index gets white.
    /// </summary>
    public static Color PlayerCol( int n )
    {
        switch( n )
        {
            case 0: return Color.red;
            case 1: return Color.blue;
            case 2: return Color.yellow;
            case 3: return Color.cyan;
            case 4: return new Color( 0.8f, 0.4f, 0.4f );
            case 5: return new Color( 0.7f, 0.5f, 0.1f );
        }

        return Color.white;
    }
}
