/*
 * Runs one board game session as a Unity component. Awake wires up shared services, Start derives
 * scale values and the object hierarchy, and NewGame builds the Board model, a separate PathBoard
 * copy and the tile, coin and player graphics from a BoardData. FixedUpdate then drives each fixed
 * step according to State: input, animations and the all-players-dead check. That check leads to a
 * rewind dialog or the GameOver scene. Progress is mirrored into PlayerPrefs by BackupToPrefs and
 * wiped by ClearBackupPrefs. Sprites are recycled through a stack shared by CreateSpriteObj and
 * DestroySpriteObj.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Match3;

public class Level : MonoBehaviour {

  // z-positions, defines depth sorting
  public const float TILE_Z = 7;
  public const float ARMOUR_Z = 6;
  public const float COIN_Z = 5;
  public const float MARKER_Z = 4;
  public const float PLAYER_Z = 3;
  public const float PARTICLE_Z = 2;

  /// <summary>
  /// Color takes components in the 0 to 1 range, so the 0 to 255 values are divided by 255.
  /// </summary>
  public static Color UI_COL = new Color(48/255f, 132/255f, 94/255f);
  public enum State {PLAY, IDLE, CASH_IN, TUTORIAL}

  // editor options/prefs
  public int width;
  public int height;
  public int startX;
  public int startY;
  public float scale;
  /// <summary>
  /// Set in Start to 1/scale, so it is only valid after Start has run.
  /// </summary>
  [HideInInspector] public float invScale;
  public float spriteScale; // extra scale
  public int time;
  public GameObject coinPrefab;
  public GameObject collectPrefab;
  public GameObject handPrefab;
  public GameObject cardPrefab;
  public GameObject slotsInPrefab; // for slotcounters
  public GameObject slotsOutPrefab; // for slotcounters

  // scene references
  public Camera cam;
  public Lib lib;
  public List<ScorePanel> scorePanels;
  public BackgroundSquares background;
  public Dialog dialog;
  public SpriteText rewindHelp;

  // external controls
  public Match3.PathBoard pathBoard;
  public PathButton pathButton;

  // internal models
  public Board board;
  public BoardData boardInit;
  [HideInInspector] public AnimManager animManager;

  // graphics
  [HideInInspector] public TileGfx[] tileGfxs;
  [HideInInspector] public CoinGfx[] coinGfxs;
  [HideInInspector] public List<PlayerControl> playerControls;
  [HideInInspector] public PlayerControl player0;

  // gameobject containers
  [HideInInspector] public GameObject poolAnchor;
  [HideInInspector] public GameObject fxAnchor;
  [HideInInspector] public GameObject anchor;
  [HideInInspector] public GameObject shaker;

  // local state
  int count;
  public State state;
  bool keyPressed;
  int timeUnits;
  int introFrames;
  int outroFrames;
  int finishFrames;
  Vector3 shakeOffset;
  int shakeDirX;
  int shakeDirY;
  [HideInInspector] public int frameCount;
  /// <summary>
  /// Holds disabled renderers parked under poolAnchor; DestroySpriteObj pushes onto it and
  /// CreateSpriteObj pops from it.
  /// </summary>
  public Stack<SpriteRenderer> spritePool = new Stack<SpriteRenderer>();
  /// <summary>
  /// Z stays 1, so only x and y are scaled by spriteScale.
  /// </summary>
  [HideInInspector] public Vector3 spriteScaleVec;

  /// <summary>
  /// Runs before Start, so Gfx.level, Lib.inst, the loaded resources and the dialog all exist
  /// before NewGame builds any graphics. The random generator is seeded with a fixed value.
  /// </summary>
  void Awake() {
    // setup singleton references
    Gfx.level = this;
    XorRandom.Init(0u);
    SoundManager.Init(gameObject);
    Lib.inst = lib;
    Lib.LoadResources();
    CamCtrl.Init(cam);
    dialog.Init();
  }

  void OnApplicationQuit() {
    // The empty-string default makes a missing key count as no saved board, so nothing is saved
    // then.
    if (PlayerPrefs.GetString("boardData", "") != "") {
      PlayerPrefs.Save();
    }
  }

  void Start() {
    invScale = 1f / scale;
    spriteScaleVec = new Vector3(spriteScale, spriteScale, 1);

    // Keeps the start cell on the board; for example, with width 8 a startX of 12 becomes 7.
    startX = Mathf.Clamp(startX, 0, width - 1);
    startY = Mathf.Clamp(startY, 0, height - 1);

    animManager = new AnimManager(this);
    poolAnchor = new GameObject("pool");
    anchor = new GameObject("anchor");
    fxAnchor = new GameObject("fx");
    shaker = new GameObject("shaker");

    // Board objects sit under anchor, which sits under shaker, so moving shaker in UpdateShakes
    // shakes them all together. fxAnchor and poolAnchor stay at the root and do not shake.
    anchor.transform.parent = shaker.transform;
    shaker.transform.parent = transform;

    NewGame(state, BoardData.LoadFromPrefs());
  }

  /// <summary>
  /// Chooses the initial data. Saved data is used if given, with its playIds replaced by the
  /// default game's. Otherwise the default game is used for PLAY and the tutorial for TUTORIAL. For
  /// IDLE or CASH_IN with no data, the previous boardInit is kept. PathBoard gets a deep copy, so
  /// path planning works on its own data.
  /// </summary>
  public void NewGame(State launchState, BoardData data = null) {
    // On the first call tileGfxs is still null, so only animManager.Kill runs; this needs
    // animManager to have been created in Start.
    DestroyGfx();
    BoardData def = BoardData.GameInit();
    if (data != null) {
      boardInit = data;
      boardInit.playIds = def.playIds;
    }
    else if (launchState == State.PLAY) boardInit = def;
    else if (launchState == State.TUTORIAL) boardInit = BoardData.TutorialInit();
    board = new Board(boardInit, true);
    pathBoard = new PathBoard(boardInit.DeepCopy());
    InitGfx();
    playerControls[0].SetEnergy(PlayerPrefs.GetInt("energy", PlayerControl.ENERGY_TOTAL));
    player0 = playerControls[0];
    frameCount = 0;
    state = launchState;
  }

  void InitGfx() {
    var scorePanel = scorePanels[0];
    scorePanel.transform.localPosition = new Vector3(0, -CamCtrl.HALF_HEIGHT);
    // Rows grow downward (TilePosition negates y), so the origin is shifted half a board left and
    // roughly half a board up.
    transform.localPosition = new Vector3(
        -CamCtrl.BOARD_SIZE.x * 0.5f, (CamCtrl.BOARD_SIZE.y - scale * 0.5f) * 0.5f);
    Debug.Log("size:" + CamCtrl.WIDTH + "," + CamCtrl.HEIGHT);
    background.Init(transform.position);

    // create spaces gfx
    tileGfxs = new TileGfx[board.length];
    for (int i = 0; i < board.length; i++) {
      Tile tile = board.tiles[i];
      tileGfxs[i] = new TileGfx(tile);
    }

    // create coins nodes layer
    coinGfxs = new CoinGfx[board.length];
    for (int i = 0; i < board.length; i++) {
      Coin coin = board.coins[i];
      coinGfxs[i] = new CoinGfx(coin);
    }

    // init player controllers, score panels, and coin pickers
    playerControls = new List<PlayerControl>();
    PlayerControl.InitInputs(board.players.Count);
    // Panels beyond the player count are hidden and get no control. This leaves one control per
    // player, and later code assumes playerControls[0] exists.
    for (int i = 0; i < scorePanels.Count; i++) {
      var panel = scorePanels[i];
      panel.Init(this);
      panel.SetVisible(i < board.players.Count);
      if (i < board.players.Count) {
        Player p = board.players[i];
        var control = new PlayerControl(p, coinGfxs[p.coin.index], panel, this);
        playerControls.Add(control);
      }
    }
    PlayerControl.InitInputs(board.players.Count); // resets mouseState to current
  }

  /// <summary>
  /// Uses the same grid mapping as TilePosition; for example, with scale 1.5, cell (2, 3) lands at
  /// (3, -4.5, z).
  /// </summary>
  public GameObject CreatePrefabAt(GameObject prefab, int x, int y, float z) {
    GameObject newObj = Instantiate(prefab, new Vector3(), Quaternion.identity);
    newObj.transform.localScale = spriteScaleVec;
    newObj.transform.parent = anchor.transform;
    newObj.transform.localPosition = new Vector3(x * scale, -y * scale, z);
    return newObj;
  }

  public SpriteRenderer CreateSpriteObj(
      Sprite sprite, Vector3 v, string layer, string name = "sprite", Transform parent = null) {
    SpriteRenderer renderer;
    GameObject newObj;
    // A pooled renderer keeps its old object name and scale, so the name argument only applies to
    // newly created objects.
    if (spritePool.Count > 0) {
      renderer = spritePool.Pop();
      renderer.enabled = true;
      newObj = renderer.gameObject;
    }
    else {
      newObj = new GameObject(name);
      renderer = newObj.AddComponent<SpriteRenderer>();
      newObj.transform.localScale = spriteScaleVec;
    }
    renderer.sortingLayerName = layer;
    if (parent == null) newObj.transform.parent = anchor.transform;
    else newObj.transform.parent = parent;
    newObj.transform.localPosition = v;
    renderer.sprite = sprite;
    return renderer;
  }

  /// <summary>
  /// A pooled renderer stays referenced by spritePool, so its object must not be destroyed
  /// elsewhere afterwards.
  /// </summary>
  public void DestroySpriteObj(SpriteRenderer renderer, bool pool = true) {
    if (pool) {
      renderer.enabled = false;
      renderer.gameObject.transform.parent = poolAnchor.transform;
      spritePool.Push(renderer);
    }
    else {
      UnityEngine.Object.Destroy(renderer.gameObject);
    }
  }

  void FixedUpdate() {
    // The early return also pauses shakes, queued sounds, the debug keys and frameCount.
    if (Dialog.open) return; // pause gameplay to read

    switch(state) {
      case State.PLAY:
        CheckInput();
        animManager.Main();
        DeathCheck();
        break;
      case State.CASH_IN:
        animManager.Main(); // run animations til done
        // after anims complete, unlock play - enables finish button
        if (animManager.groups.Count == 0 && animManager.gfxs.Count == 0) {
          playerControls[0].Death(); // trigger end of game
          DeathCheck();
        }
        break;
      case State.IDLE:
        animManager.Main();
        break;
      case State.TUTORIAL:
        CheckInput();
        animManager.Main();
        DeathCheck();
        break;
    }
    UpdateShakes();
    SoundManager.PlayQueue();

    // Debug keys: R wipes saved progress and starts fresh, Z undoes one board backup, C asks to
    // cash in, X kills player 0.
    if (Input.GetKeyDown(KeyCode.R)) {
      ClearBackupPrefs();
      NewGame(State.PLAY);
    }
    if (Input.GetKeyDown(KeyCode.Z)) {
      RestoreBackup();
    }
    if (Input.GetKeyDown(KeyCode.C)) {
      CashIn(true);
    }
    if (Input.GetKeyDown(KeyCode.X)) {
      playerControls[0].Death();
    }
    frameCount++;
  }

  public void TryAgain() {
    NewGame(State.PLAY, boardInit);
  }

  public void NextLevel() {
    NewGame(State.PLAY, boardInit);
  }

  /// <summary>
  /// Acts only when every control is dead. The freeCharges flag (default 1) grants
  /// PathBoardGfx.CHARGES; otherwise the "help" pref is used, and CASH_IN forces zero. For example,
  /// on the first death with freeCharges 1, accepting the rewind stores help as CHARGES-1 and
  /// clears the flag, so the next death reads help instead.
  /// </summary>
  void DeathCheck() {
    var dead = 0;
    foreach (PlayerControl control in playerControls) {
      if (control.dead) dead++;
    }
    if (dead == playerControls.Count) {
      bool freeCharges = PlayerPrefs.GetInt("freeCharges", 1) == 1;
      int charges = PlayerPrefs.GetInt("help", 0);
      if (freeCharges) charges = PathBoardGfx.CHARGES;
      if (state == State.CASH_IN) charges = 0;
      if (charges > 0) {
        rewindHelp.SetText("help x " + charges);
        Dialog.Show("Rewind", 
            () => Transition.ToCallback(
                  () => {
                    if (freeCharges) PlayerPrefs.SetInt("freeCharges", 0);
                    PlayerPrefs.SetInt("help", charges - 1);
                    NewGame(State.PLAY, BoardData.LoadFromPrefs());
                  }, 60
                ),
            GameOver,
            false, 120, false);
      }
      else {
        GameOver();
      }
      // Set whichever branch ran, so the check does not fire again on the next step.
      state = State.IDLE;
    }
  }

  public void GameOver() {
    var scorePanel = scorePanels[0];
    // Clearing the backup keeps a relaunch from resuming a finished run. The score values go to
    // static GameOverUI fields because the scene changes next.
    ClearBackupPrefs();
    GameOverUI.score.value = scorePanel.CurrentScore();
    GameOverUI.bestScore = scorePanel.best;
    GameOverUI.newBest = scorePanel.newBest;
    Transition.ToScene("GameOver", 120);
    state = State.IDLE;
  }

  /// <summary>
  /// With winning true, a confirm dialog runs the action; cancelling returns the path board to WAIT
  /// and releases the swipe. With false, the cash-in happens immediately. The action clears saved
  /// progress so the run cannot be resumed.
  /// </summary>
  public void CashIn(bool winning) {
    Action action = () => {
      var cashAnim = animManager.CashIn(player0); // so cash anim can be slotted in to anims
      cashAnim.begin();
      player0.pathBoardGfx.Hide();
      PlayerControl.CancelSwipe(); // release path animation
      for (int i = 0; i < tileGfxs.Length; i++) {
        var tileGfx = tileGfxs[i];
        tileGfx.reach.color = Color.clear;
      }
      state = State.CASH_IN;
      ClearBackupPrefs();
    };
    if (winning) {
      Dialog.Show("ConfirmCashIn", action, () => {
          pathBoard.state = Match3.PathBoard.State.WAIT;
          player0.pathBoardGfx.Update();
          PlayerControl.CancelSwipe(); // release path animation
          }, false, 0, false);
    }
    else {
      action(); // cash in now
    }
  }

  void CheckInput() {
    // Fills PlayerPrefs.inputs first; each control then picks its entry by player number.
    PlayerControl.LoadInputs(this);
    foreach (var control in playerControls) {
      control.input = PlayerControl.inputs[control.player.n];
      control.CheckInput();
      control.UpdatePathBoard();
    }
  }

  public void Shake(int x, int y) {
    // A shake weaker than the current offset on either axis is ignored. A zero axis gets direction
    // -1.
    if (Mathf.Abs(x) < Mathf.Abs(shakeOffset.x)) return;
    if (Mathf.Abs(y) < Mathf.Abs(shakeOffset.y)) return;
    shakeOffset.x = x;
    shakeOffset.y = y;
    shakeDirX = x > 0 ? 1 : -1;
    shakeDirY = y > 0 ? 1 : -1;
  }

  /// <summary>
  /// Each step flips the offset's sign and shrinks it by 1 when it returns to its starting side.
  /// For example, Shake(3,0) gives x offsets -3, 2, -2, 1, -1, 0 and then stops.
  /// </summary>
  public void UpdateShakes() {
    if (shakeOffset.y != 0) {
      shakeOffset.y = -shakeOffset.y;
      if (shakeDirY == 1 && shakeOffset.y > 0) shakeOffset.y -= 1;
      if (shakeDirY == -1 && shakeOffset.y < 0) shakeOffset.y += 1;
    }
    if (shakeOffset.x != 0) {
      shakeOffset.x = -shakeOffset.x;
      if (shakeDirX == 1 && shakeOffset.x > 0) shakeOffset.x -= 1;
      if (shakeDirX == -1 && shakeOffset.x < 0) shakeOffset.x += 1;
    }
    shaker.transform.localPosition = shakeOffset;
  }

  public void UpdateReach(PlayerControl playerControl) {
    for (int i = 0; i < tileGfxs.Length; i++) {
      var tile = tileGfxs[i];
      tile.UpdateReach(playerControl);
    }
  }

  /// <summary>
  /// Returns the number of the first player with the highest score, or -1 when equal reaches
  /// Count-1. Equal counts scores that match the running best. For example, 5,5,5 gives -1, while
  /// 5,5,3 returns the first player. With one player, equal 0 matches Count-1, so -1 is returned.
  /// </summary>
  public int WinnerN() {
    int best = -1;
    int score = -1;
    int equal = 0;
    foreach (var control in playerControls) {
      int newScore = control.scorePanel.CurrentScore();
      if (newScore > score) {
        best = control.player.n;
        score = newScore;
      }
      else if (newScore == score) equal++;
    }
    if (equal == playerControls.Count - 1) best = -1; // all scores equal
    return best;
  }

  // the caller manages timing
  public bool madeABackup;
  // store state in prefs in case the app dies
  public void BackupToPrefs() {
    // Writes at most once until a caller resets madeABackup. It stores score, energy, board and
    // charges together.
    if (!madeABackup) {
      Debug.Log("madeABackup");
      scorePanels[0].SaveScore();
      PlayerPrefs.SetInt("energy", playerControls[0].energy); // hack, since only one player actually uses this feature
      BoardData.SaveToPrefs(board);
      playerControls[0].pathBoardGfx.SaveCharges();
      madeABackup = true;
    }
  }

  /// <summary>
  /// Writes defaults for every progress key and saves at once. freeCharges 1 re-enables the free
  /// rewind in DeathCheck.
  /// </summary>
  public static void ClearBackupPrefs() {
    PlayerPrefs.SetInt("cash", 0);
    PlayerPrefs.SetString("rank", string.Empty);
    PlayerPrefs.SetInt("energy", PlayerControl.ENERGY_TOTAL);
    PlayerPrefs.SetString("boardData", string.Empty);
    PlayerPrefs.SetInt("help", PathBoardGfx.FREE_CHARGES);
    PlayerPrefs.SetInt("freeCharges", 1);
    PlayerPrefs.Save();
  }

  public void SaveBoardFile() {
    BoardData.SaveToFile(board);
  }

  public void LoadBoardFile() {
    BoardData.LoadFromFile(board);
    SetLevelToBoard(true);
  }

  /// <summary>
  /// Does nothing with no backups. Otherwise it takes the light SetLevelToBoard path, which keeps
  /// the existing graphics.
  /// </summary>
  public void RestoreBackup() {
    if (board.backups.Count == 0) return;
    board.RestoreBackup();
    SetLevelToBoard();
  }

  /// <summary>
  /// Order matters: live state is saved into data, the data is resized, the board is re-initialised
  /// and the state is reloaded. Graphics are then rebuilt because the cell count changed.
  /// </summary>
  public void ResizeBoard(int width, int height, int offsetX = 0, int offsetY = 0) {
    board.data.SaveStateFromBoard(board);
    board.data.Resize(width, height, offsetX, offsetY);
    this.width = width;
    this.height = height;
    board.Init(false);
    board.data.LoadStateToBoard(board);
    SetLevelToBoard(true);
  }

  public void SetLevelToBoard(bool reboot = false) {
    if (reboot) {
      DestroyGfx();
      // The path board and the controls are rebuilt too, for a board whose size has changed.
      pathBoard = new Match3.PathBoard(board.data.DeepCopy());
      InitGfx();
      player0 = playerControls[0];
    }
    else {
      // The light path assumes the cell count is unchanged and only resyncs coin graphics. Coins
      // on locked tiles get their renderer hidden.
      for (int i = 0; i < board.length; i++) {
        coinGfxs[i].SetToCoin();
      }
      //player control holds reference to coin gfx which is destoryed and recreated on backup
      foreach (PlayerControl control in playerControls) {
        control.AssignCoinGfx(coinGfxs[control.player.coin.index]);
      }
      for (int i = 0; i < board.length; i++) {
        if (board.tiles[i].locked>0) coinGfxs[i].gameObject.GetComponent<Renderer>().enabled = false;
      }
    }
  }

  public Vector3 TilePosition(int x, int y, float z = 0) {
    return new Vector3(x*scale, -y*scale, z);
  }

  public Vector3 FxTilePosition(int x, int y) {
    // Adds the level's offset for objects under fxAnchor, which is not under the level. The shake
    // offset is not included.
    return new Vector3(x*scale, -y*scale) + transform.localPosition;
  }

  void DestroyGfx() {
    if (tileGfxs != null && tileGfxs.Length > 0) {
      for (int i = 0; i < tileGfxs.Length; i++) {
        tileGfxs[i].Kill(false);
      }
      for (int i = 0; i < coinGfxs.Length; i++) {
        coinGfxs[i].Kill(false);
      }
    }
    animManager.Kill(false);
  }

  /// <summary>
  /// Tiles get an alpha 0.5 below the coins; for example, v 1 gives coins 1 and tiles 0.5.
  /// </summary>
  public void SetGfxAlpha(float v) {
    Color c = new Color(1,1,1,v);
    foreach (var coinGfx in coinGfxs) {
      coinGfx.renderer.color = c;
    }
    c.a -= 0.5f;
    foreach (var tileGfx in tileGfxs) {
      tileGfx.renderer.color = c;
    }
  }

}
