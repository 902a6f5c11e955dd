/*
 * Holds a hand's card objects and its rank object.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandLib : MonoBehaviour
{
  public List<GameObject> cards;
  public GameObject rank;
}
