/*
 * Cycles an Image through a set of loaded sprites at random, swapping every ChangeInterval seconds
 * once BeginRandomizing is called. LoadSprites must fill the set first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	public class ASpriteRandomizer : MonoBehaviour
	{
		public float ChangeInterval = 0.25f;

		protected List<Sprite> SpriteSet = new List<Sprite>();
		protected float NextChangeTime;

		protected bool IsRandomizing;

		protected void Update()
		{
			ALogger.LogSpamStatus("UPDATE BEGIN ASpriteRandomizer");
			if (!IsRandomizing)
			{
				ALogger.LogSpamStatus("UPDATE END A ASpriteRandomizer");
				return;
			}


			if (Time.fixedTime > NextChangeTime)
			{
				NextChangeTime = Time.fixedTime + ChangeInterval;
				RandomizeSprite();
			}
			ALogger.LogSpamStatus("UPDATE END B ASpriteRandomizer");
		}

		public void BeginRandomizing()
		{
			IsRandomizing = true;
			// Shows a sprite at once rather than waiting one interval.
			RandomizeSprite();
			NextChangeTime = Time.fixedTime + ChangeInterval;

		}

		public void RandomizeSprite()
		{
			int r = Random.Range(0, SpriteSet.Count);
			ApplySprite(SpriteSet[r]);
		}

		public void ApplySprite(Sprite s)
		{
			GetComponent<Image>().sprite = s;
		}

		public void LoadSprites(string spriteBase, int dieOffset = 0)
		{
			// Loads names made of spriteBase followed by an index. For example, base "X" with
			// offset 1 tries X1, X2 and so on, stopping at the first missing sprite or after 99
			// attempts.
			int maxAttempts = 99;
			for (int ii = 0; ii < maxAttempts; ii++)
			{
				var load = Resources.Load(string.Format("{0}{1}", spriteBase, ii + dieOffset), typeof(Sprite)) as Sprite;
				if (load == null)
					break;
				SpriteSet.Add(load);
			}
		}
	}
}
