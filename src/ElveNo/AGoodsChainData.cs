/*
 * Holds one good's ID and image, plus separate ID and sprite lists for the goods it comes from and
 * the goods it turns into.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo
{
  public class AGoodsChainData
  {
    public string GoodID;
    public Sprite GoodImage;

    // Good Details
    public List<string> ComesFromIDs = new List<string>();
    public List<Sprite> ComesFromSprites = new List<Sprite>();

    // Construction Details
    public List<string> TurnsIntoIDs = new List<string>();
    public List<Sprite> TurnsIntoSprites = new List<Sprite>();
  }
}
