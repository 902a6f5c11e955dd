/*
 * Shows a poker hand made from coin ids. AddCard reveals cards one by one into cardIds, which
 * starts with five slots, and when the hand is full it hides them and passes the ids to
 * CreateCardCollect. Data snapshots the hand, and LoadData replays it through AddCard. GetRank
 * scores ids with the ALL id acting as wild. Kill animates the cards away, records achievement and
 * gem-flush statics, pays coins by rank unless the board objective includes POKER_RANK, and stores
 * the rank on the owner.
 */
using System;
using System.Collections.Generic;
using Vector3 = UnityEngine.Vector3;
using GameObject = UnityEngine.GameObject;
using SpriteRenderer = UnityEngine.SpriteRenderer;
using Animator = UnityEngine.Animator;
using Match3;

public class HandGfx : EaseGfx
{
  [Serializable]
  public class Data
  {
    public Coin.ID[] ids;
    public int index;  // index to next card

    public Data() { }
    public Data(HandGfx handGfx)
    {
      ids = new Coin.ID[handGfx.cardIds.Length];
      Array.Copy(handGfx.cardIds, ids, ids.Length);
      index = handGfx.cardIndex;
    }
  }


  public enum Rank
  {
    NONE,
    PAIR,
    TWO_PAIR,
    THREE,
    FULL_HOUSE,
    FOUR,
    FLUSH,
  }

  public const int RANKS = 6;
  public GameObject hand;
  public List<GameObject> cards;
  public GameObject rank;
  public PlayerControl owner;

  public List<SpriteRenderer> cardRenderers;
  public SpriteRenderer rankRenderer;
  public List<Animator> cardAnimators;
  public Coin.ID[] cardIds;  // actual instances per drawn card
  public int cardIndex;  // index of next card to draw

  /// <summary>
  /// Static and shared by all hands; Kill only ever adds keys to it.
  /// </summary>
  public static Dictionary<Rank, bool> cheevoSubmitted = new Dictionary<Rank, bool>();
  public static bool gemFlush = false;
  /// <summary>
  /// The number of collect effects Kill spawns for each rank. NONE gives 0, which plays the fail
  /// sound instead.
  /// </summary>
  public static Dictionary<Rank, int> rankToCoins = new Dictionary<Rank, int>
  {
    { Rank.NONE, 0 },
    { Rank.PAIR, 2 },
    { Rank.TWO_PAIR, 5 },
    { Rank.THREE, 10 },
    { Rank.FULL_HOUSE, 25 },
    { Rank.FOUR, 35 },
    { Rank.FLUSH, 50 },
  };

  public HandGfx(
    GameObject hand,
    List<GameObject> cards,
    GameObject rank,
    PlayerControl owner = null)
  {
    // hand also becomes gameObject, so inherited ease movement moves the whole hand.
    this.hand = gameObject = hand;
    this.cards = cards;
    this.rank = rank;
    this.owner = owner;
    this.cardIds = new Coin.ID[5];
    cardRenderers = new List<SpriteRenderer>();
    // Renderers and animators are stored in the same order as cards, so index i refers to the same
    // card in all three lists.
    cards.ForEach(x => cardRenderers.Add(x.GetComponent<SpriteRenderer>()));
    cardAnimators = new List<Animator>();
    cards.ForEach(x => cardAnimators.Add(x.GetComponent<Animator>()));
    rankRenderer = rank.GetComponent<SpriteRenderer>();
    active = true;
  }


  /// <summary>
  /// Rejects a full snapshot. Because index is then below the length, replaying with a null owner
  /// never completes the hand, so no card collect is triggered.
  /// </summary>
  public void LoadData(Data data)
  {
    if (data.index >= cardIds.Length)
    {
      UnityEngine.Debug.Log("full hand?");
      return;
    }
    cardIndex = 0;
    for (int i = 0; i < data.index; i++)
      AddCard(data.ids[i], null);
  }


  public void SetCards(Coin.ID[] cardIds)
  {
    this.cardIds = new Coin.ID[cardIds.Length];
    Array.Copy(cardIds, this.cardIds, cardIds.Length);

    for (int i = 0; i < cardIds.Length; i++)
    {
      SpriteRenderer renderer = cardRenderers[i];
      cardAnimators[i].enabled = false;
      renderer.sprite = Lib.cardSpriteLookup[cardIds[i]];
    }

    // show poker rank
    Rank rank = GetRank(cardIds);

    if (rank != Rank.NONE)
    {
      rankRenderer.sprite = Lib.pokerRankLookup[rank];
    }
    else
    {
      rankRenderer.enabled = false;
    }
  }


  // call per card drawn.  handles end-of-hand stuff
  public void AddCard(Coin.ID id, PlayerControl owner)
  {
    // show the next card
    SpriteRenderer rend = cardRenderers[cardIndex];
    rend.enabled = true;
    rend.sprite = Lib.cardSpriteLookup[id];

    // check if all cards have been drawn
    cardIds[cardIndex] = id;
    cardIndex++;
    // With five slots, the fifth card takes cardIndex from 4 to 5 and ends the hand.
    if (cardIndex >= cardIds.Length)
    {
      HideCards();
      level.animManager.CreateCardCollect(owner, cardIds);
    }
  }


  // hides all the cards
  public void HideCards()
  {
    cardRenderers.ForEach(x => x.enabled = false);
    cardAnimators.ForEach(x => x.enabled = false);
    rankRenderer.enabled = false;
    cardIndex = 0;
  }


  // animates cards going back into the deck
  public override void Kill(bool pool = true)
  {
    // animate the cards back into this
    for (int i = 0; i < cards.Count; i++)
    {
      Animator animator = cardAnimators[i];
      animator.enabled = true;
      animator.SetTrigger("disappear");
      GameObject card = cards[i];
      // Keeps each card where it appears by adding the hand's position to the card's local offset
      // before moving the card under fxAnchor.
      objPos = gameObject.transform.localPosition + card.transform.localPosition;
      card.transform.parent = level.fxAnchor.transform;
      card.transform.localPosition = objPos;
      WaitDestroyObj destroyObj = card.AddComponent<WaitDestroyObj>();
      destroyObj.SetDelay(20);
    }

    // achievement?
    Rank rank = GetRank(cardIds);
    if (rank != Rank.NONE)
    {
      if (!cheevoSubmitted.ContainsKey(rank))
        cheevoSubmitted[rank] = true;

      // A flush resets the gemFlush flag that GetRank set.
      if (rank == Rank.FLUSH && gemFlush)
        gemFlush = false;
    }

    // coins
    if ((level.board.data.objective & BoardData.Objective.POKER_RANK) == 0)
    {
      Vector3 pos = hand.transform.localPosition + new Vector3(12, 0);
      int coins = rankToCoins[rank];
      if (coins == 0)
      {
        SoundManager.PlaySfx("poker-fail");
      }
      else
      {
        while (coins-- > 0)
          level.animManager.CreateCollect(pos, owner, "poker", true);
      }
    }

    // destroy the hand
    owner.lastRank = rank;
    GameObject.Destroy(this.rank);
    GameObject.Destroy(hand);
  }

  // returns the poker rank for the set of cards
  public static Rank GetRank(Coin.ID[] cards)
  {
    Dictionary<Coin.ID, int> counts = new Dictionary<Coin.ID, int>();
    int wildCount = 0;
    foreach (Coin.ID card in cards)
    {
      if (card == Coin.ID.ALL) wildCount++;
      if (counts.ContainsKey(card))
      {
        counts[card]++;
      }
      else
      {
        counts[card] = 1;
      }
    }

    // make wild cards into a color
    if (wildCount > 0 && wildCount < cards.Length)
    {
      int max = 0;
      Coin.ID maxColor = Coin.ID.NONE;
      foreach (Coin.ID key in counts.Keys)
      {
        int count = counts[key];
        if (key != Coin.ID.ALL && count > max)
        {
          max = count;
          maxColor = key;
        }
      }
      counts[maxColor] += wildCount;
      // The ALL key stays in the table with a count of 0, so it adds nothing to the rank.
      counts[Coin.ID.ALL] = 0;
    }

    Rank rank = Rank.NONE;
    bool flushHasGem = false;
    foreach (Coin.ID key in counts.Keys)
    {
      int count = counts[key];
      // A GEM anywhere in the set marks the hand, but gemFlush is set only when the result is
      // FLUSH.
      if (key == Coin.ID.GEM) flushHasGem = true;
      if (count > 1)
      {
        if (count == 2)
        {
          if (rank == Rank.PAIR)
          {
            rank = Rank.TWO_PAIR;
          }
          else if (rank == Rank.THREE)
          {
            rank = Rank.FULL_HOUSE;
          }
          else if (rank == Rank.NONE)
          {
            rank = Rank.PAIR;
          }
        }
        else if (count == 3)
        {
          if (rank == Rank.PAIR)
          {
            rank = Rank.FULL_HOUSE;
          }
          else if (rank == Rank.NONE)
          {
            rank = Rank.THREE;
          }
        }
        else if (count == 4)
        {
          rank = Rank.FOUR;
        }
        else if (count == 5)
        {
          rank = Rank.FLUSH;
        }
      }
    }
    if (rank == Rank.FLUSH && flushHasGem)
      gemFlush = true;
    return rank;
  }
}
