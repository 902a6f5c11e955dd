/*
 * Loads the game's sprites and audio into static lookup tables, once per process. LoadResources
 * fills dictionaries from Resources folders, and the loaded flag makes later calls return at once.
 * Level.Awake sets inst and calls it before any graphics are built. Sprites are picked by fixed
 * positions in the arrays LoadAll returns, so the asset order and these indices must be kept in
 * step.
 */
using System.Collections.Generic;
using UnityEngine;
using Match3;

public class Lib : MonoBehaviour {

  /// <summary>
  /// Inspector-assigned sprites, reached through inst.
  /// </summary>
  public Sprite white;
  public Sprite shroud;
  public Sprite path;
  public List<Sprite> helpPanel;
  public List<Sprite> helpBack;
  public List<Sprite> helpIcon;

  /// <summary>
  /// Set both in this Awake and by Level.Awake from its lib field.
  /// </summary>
  public static Lib inst;
  public static Sprite[] sprites;
  public static Sprite[][] pieceSprites;
  public static Dictionary<string, Sprite> spriteLookup;
  public static Dictionary<string, Sprite[]> pieceSpriteLookup;
  public static Dictionary<Coin.ID, Sprite> cardSpriteLookup;
  public static Dictionary<HandGfx.Rank, Sprite> pokerRankLookup;
  public static Dictionary<string, AudioClip> audioLookup;

  /// <summary>
  /// Static, so it survives scene loads such as the move to the GameOver scene, and resources load
  /// only once.
  /// </summary>
  static bool loaded = false;
  void Awake() {
    inst = this;
  }

  public static void LoadResources() {
    if (loaded) return;

    // audio
    audioLookup = new Dictionary<string, AudioClip>();
    var audioClips = Resources.LoadAll<AudioClip>("Audio/");
    for (int i = 0; i < audioClips.Length; i++) {
      // Keyed by clip name; if two clips share a name, the later one overwrites the earlier.
      audioLookup[audioClips[i].name] = audioClips[i];
    }

    // sprites
    sprites = Resources.LoadAll<Sprite>("Textures/sprites");
    spriteLookup = new Dictionary<string, Sprite>();
    spriteLookup["dead"] = sprites[1];
    spriteLookup["gem-card"] = sprites[2];
    spriteLookup["skull-card"] = sprites[3];
    spriteLookup["skull"] = sprites[4];
    spriteLookup["skull-hit"] = sprites[5];
    spriteLookup["slots"] = sprites[6];
    spriteLookup["block"] = sprites[7];
    spriteLookup["coin-play"] = sprites[8];
    spriteLookup["coin-init"] = sprites[9];
    spriteLookup["collect-box"] = sprites[10];
    spriteLookup["clock"] = sprites[11];
    spriteLookup["energy"] = sprites[12];
    spriteLookup["cage"] = sprites[13];
    spriteLookup["lock-cage"] = sprites[14];
    spriteLookup["marker"] = sprites[16];
    spriteLookup["armour"] = sprites[17];
    spriteLookup["gem"] = sprites[18];
    spriteLookup["gem-collect"] = sprites[25];

    spriteLookup["player0"] = sprites[32]; // red
    spriteLookup["player1"] = sprites[33]; // blue
    spriteLookup["player2"] = sprites[34]; // yellow
    spriteLookup["player3"] = sprites[35]; // cyan
    spriteLookup["player4"] = sprites[36]; // pink
    spriteLookup["player5"] = sprites[37]; // orange
    spriteLookup["card"] = sprites[42];
    spriteLookup["player-dead0"] = sprites[48];
    spriteLookup["player-dead1"] = sprites[49];
    spriteLookup["player-dead2"] = sprites[50];
    spriteLookup["player-dead3"] = sprites[51];
    spriteLookup["player-dead4"] = sprites[52];
    spriteLookup["player-dead5"] = sprites[53];
    spriteLookup["hat0"] = sprites[64];
    spriteLookup["hat1"] = sprites[65];
    spriteLookup["hat2"] = sprites[66];
    spriteLookup["hat3"] = sprites[67];
    spriteLookup["hat4"] = sprites[68];
    spriteLookup["hat5"] = sprites[69];

    spriteLookup["tile-death"] = sprites[75];
    spriteLookup["harvester"] = sprites[76];
    spriteLookup["tile-harvester-death"] = sprites[77];
    spriteLookup["tile"] = sprites[80];
    spriteLookup["tile-locked"] = sprites[81];
    spriteLookup["spawn-up"] = sprites[82];
    spriteLookup["spawn-right"] = sprites[83];
    spriteLookup["spawn-down"] = sprites[84];
    spriteLookup["spawn-left"] = sprites[85];
    spriteLookup["tile-harvester"] = sprites[86];
    spriteLookup["tile-harvester-locked"] = sprites[87];

    spriteLookup["red"] = sprites[96];
    spriteLookup["red-card"] = sprites[103];
    spriteLookup["blue"] = sprites[112];
    spriteLookup["blue-card"] = sprites[119];
    spriteLookup["yellow"] = sprites[128];
    spriteLookup["yellow-card"] = sprites[135];
    spriteLookup["cyan"] = sprites[144];
    spriteLookup["cyan-card"] = sprites[151];
    spriteLookup["pink"] = sprites[160];
    spriteLookup["pink-card"] = sprites[167];
    spriteLookup["orange"] = sprites[176];
    spriteLookup["orange-card"] = sprites[183];

    spriteLookup["all"] = sprites[192];
    spriteLookup["all-card"] = sprites[203];
    spriteLookup["bomb"] = sprites[208];
    spriteLookup["bomb-card"] = sprites[220];
    spriteLookup["nuke"] = sprites[256];
    spriteLookup["nuke-card"] = sprites[263];

    spriteLookup["die1"] = sprites[272];
    spriteLookup["die2"] = sprites[273];
    spriteLookup["die3"] = sprites[274];
    spriteLookup["die4"] = sprites[275];
    spriteLookup["die5"] = sprites[276];
    spriteLookup["die6"] = sprites[277];
    spriteLookup["die7"] = sprites[278];

    spriteLookup["glass"] = sprites[320];

    // Built from spriteLookup entries, so it must come after them; a missing key would throw
    // KeyNotFoundException.
    cardSpriteLookup = new Dictionary<Coin.ID, Sprite> {
      {Coin.ID.RED, spriteLookup["red-card"]}, {Coin.ID.BLUE, spriteLookup["blue-card"]},
      {Coin.ID.YELLOW, spriteLookup["yellow-card"]}, {Coin.ID.CYAN, spriteLookup["cyan-card"]},
      {Coin.ID.PINK, spriteLookup["pink-card"]}, {Coin.ID.ORANGE, spriteLookup["orange-card"]},
      {Coin.ID.ALL, spriteLookup["all-card"]},
      {Coin.ID.GEM, spriteLookup["gem-card"]}, {Coin.ID.SKULL, spriteLookup["skull-card"]},
      {Coin.ID.BOMB, spriteLookup["bomb-card"]}, {Coin.ID.NUKE, spriteLookup["nuke-card"]}
    };

    // Most pieces get three frames; cage, lock-cage and die get four.
    pieceSpriteLookup = new Dictionary<string, Sprite[]>();
    pieceSpriteLookup["all"] = new[] {sprites[204], sprites[205], sprites[206]};
    pieceSpriteLookup["red"] = new[] {sprites[104], sprites[105], sprites[106]};
    pieceSpriteLookup["blue"] = new[] {sprites[120], sprites[121], sprites[122]};
    pieceSpriteLookup["yellow"] = new[] {sprites[136], sprites[137], sprites[138]};
    pieceSpriteLookup["cyan"] = new[] {sprites[152], sprites[153], sprites[154]};
    pieceSpriteLookup["pink"] = new[] {sprites[168], sprites[169], sprites[170]};
    pieceSpriteLookup["orange"] = new[] {sprites[184], sprites[185], sprites[186]};
    pieceSpriteLookup["skull"] = new[] {sprites[88], sprites[89], sprites[90]};
    pieceSpriteLookup["armour"] = new[] {sprites[221], sprites[222], sprites[223]};
    pieceSpriteLookup["cage"] = new[] {sprites[56], sprites[57], sprites[58], sprites[59]};
    pieceSpriteLookup["lock-cage"] = new[] {sprites[60], sprites[61], sprites[62], sprites[63]};
    pieceSpriteLookup["die"] = new[] {sprites[281], sprites[282], sprites[283], sprites[284]};
    pieceSpriteLookup["glass"] = new[] {sprites[328], sprites[329], sprites[330]};

    var pieceNames = new[] {"all", "red", "blue", "yellow", "cyan", "pink", "orange"};
    foreach (var name in pieceNames) {
      // The block- keys share the same array objects as the plain keys rather than copies, so
      // changing an element affects both.
      pieceSpriteLookup["block-" + name] = pieceSpriteLookup[name];
    }

    // hand ranks
    var ranks = Resources.LoadAll<Sprite>("Textures/poker-ranks");
    pokerRankLookup = new Dictionary<HandGfx.Rank, Sprite>();
    pokerRankLookup.Add(HandGfx.Rank.FLUSH, ranks[0]);
    pokerRankLookup.Add(HandGfx.Rank.FOUR, ranks[1]);
    pokerRankLookup.Add(HandGfx.Rank.FULL_HOUSE, ranks[2]);
    pokerRankLookup.Add(HandGfx.Rank.THREE, ranks[3]);
    pokerRankLookup.Add(HandGfx.Rank.TWO_PAIR, ranks[4]);
    pokerRankLookup.Add(HandGfx.Rank.PAIR, ranks[5]);

    // Set last, so if any lookup above throws, the next call retries the whole load.
    loaded = true;
  }
}
