using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ADiceManager : MonoBehaviour
    {
        public static ADiceManager Instance;
        public GameObject DieFlyoffPrefab;

        [HideInInspector]
        public Dictionary<GameDieType, List<Sprite>> DiceSprites = new Dictionary<GameDieType, List<Sprite>>();

        // Use this for initialization
        void Start()
        {
            // Instance is only set in Start, so other scripts reading it earlier, such as in their
            // Awake, get null.
            Instance = this;
            List<Sprite> theDefaultSprites = new List<Sprite>();

            // Seven sprites are loaded so a face value can index the list directly; index 0 is
            // also included.
            for (int i = 0; i < 7; i++) // 0 to 6 are valid dice sizes
            {
                Sprite theSprite = Resources.Load(string.Format("Misc/DieSprite{0}", i), typeof(Sprite)) as Sprite;
                theDefaultSprites.Add(theSprite);
            }

            DiceSprites.Add(GameDieType.DT_Default, theDefaultSprites);
        }

        // Update is called once per frame
        void Update()
        {

        }



        public Sprite GetDieSprite(int dieVal, GameDieType dieType)
        {
            // Unknown die types fall back to the default set; an out-of-range dieVal throws from
            // the list indexer.
            if (DiceSprites.ContainsKey(dieType))
                return DiceSprites[dieType][dieVal];

            return DiceSprites[GameDieType.DT_Default][dieVal];
        }

        public string GetDieSpriteBase(GameDieType dieType)
        {
            // The same path is returned for every die type.
            return "Misc/DieSprite";
        }

        public Sprite GetSpriteForDieEffect(DieEffectType det)
        {
            // Loads on every call; the file name is the enum member name, and a missing sprite
            // yields null.
            return Resources.Load(string.Format("Misc/DieEffect-{0}", det.ToString()), typeof(Sprite)) as Sprite;
        }

        #region DiceMath

        /// <summary>
        /// Gets the odds of rolling the target or LESS, for 3 dice with 6 sides
        /// </summary>
        /// <returns>The dice chance value.</returns>
        public static float GetDiceChanceValueEqualOrLess(int targetNumber)
        {
            // This is ONLY valid for 3 dice with 6 sides!
            float[] vals = new float[] { 0f, 0f, 0f, 0.0046f, 0.0185f, 0.0462f, 0.0925f, 0.162f, 0.2592f, 0.375f, 0.5f, 0.625f, 0.7407f, 0.8379f, 0.9074f, 0.9537f, 0.9814f, 0.9953f, 1f };

            // Indexes 0 to 2 are zero because three dice cannot total below 3; anything at 18 or
            // above is certain.
            if (targetNumber < 0)
                return 0f;

            if (targetNumber >= vals.Length)
                return 1f;

            // Example: a target of 10 gives 0.5, since totals of 3 to 10 cover half of the 216
            // outcomes.
            return vals[targetNumber];
        }

        /// <summary>
        /// Gets the odds of rolling the target or MORE, for 3 dice of 6 sides.
        /// </summary>
        /// <returns>The dice chance value.</returns>
        public static float GetDiceChanceValueEqualOrMore(int targetNumber)
        {
            // Each entry is equal to 1 - the EqualOrLess chance of (targetNumber - 1)

            float[] vals = new float[] { 1f, 1f, 1f, 1f, 0.9953f, 0.9814f, 0.9537f, 0.9074f, 0.8379f, 0.7407f, 0.625f, 0.5f, 0.375f, 0.2592f, 0.162f, 0.0925f, 0.0462f, 0.0185f, 0.0046f };

            // Example: a target of 11 gives 0.5, matching 1 minus the EqualOrLess value for 10; 19
            // or more returns 0.
            if (targetNumber < 0)
                return 1f;

            if (targetNumber >= vals.Length)
                return 0f;

            return vals[targetNumber];
        }

        /// <summary>
        /// Returns the total value of the passed dice as single, flat total.  I.e., 1 + 1 + 2 = 4
        /// </summary>
        /// <returns>The total.</returns>
        public static int GetDiceTotal(List<int> diceValues)
        {
            int theTotal = 0;

            foreach (int theVal in diceValues)
            {
                // An empty list gives 0.
                theTotal += theVal;
            }

            return theTotal;
        }


        /// <summary>
        /// Given a list of dice, attempts to find the number of times the passed value was matched...
        /// </summary>
        public static int GetDiceMatchCount(List<int> diceValues, int valToMatch)
        {
            int matchCount = 0;
            foreach (int dieVal in diceValues)
            {
                if (dieVal == valToMatch)
                    matchCount++;
            }

            return matchCount;
        }

        /// <summary>
        /// Given a list of dice, returns the number of dice that presented an identical value.
        /// Pairs will count as 2, 3 of a kind will count as 3, 2 pair will count as 2, etc.
        /// This only counts as a single "combo", so 2 pair = 2, or 3 of a kind = 3.  It would not return 3 pair = 3.
        /// </summary>
        /// <param name="diceValues">Dice values.</param>
        public static int GetMaxDiceMatchLength( List<int> diceValues )
        {
            int i;
            int bestLength = 0;

            // Start at 1 to see if anything at all matched
            for (i = 1; i <= 6; i++)
            {
                int length = GetDiceMatchCount(diceValues, i);

                if (length > bestLength)
                    bestLength = length;
            }

            // Example: 2, 5, 2 gives 2; all-different dice give 1; an empty list gives 0.
            return bestLength;
        }
        #endregion
    }
}
