using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Moves a UI element from its current anchored position to a target one (and optionally
	/// scales it) over InterpDuration seconds, after a delay; plays SoundEventStart when the move
	/// starts and can destroy the element when it arrives.
	/// </summary>
	public class AUIInterpolate : MonoBehaviour
	{
		public float InterpDuration = 1.0f;
		public bool DestroyAtEnd = false;

		/// <summary>
		/// Sound event played when the interpolation starts; empty plays nothing.
		/// </summary>
		public string SoundEventStart = "";

		protected bool IsInterpolating = false;
		protected bool StartSoundPlayed = false;
		protected float InterpStartTime;
		protected Vector2 FromPos;
		protected Vector2 ToPos;

		protected bool IsScaling = false;
		protected Vector3 FromScale;
		protected Vector3 ToScale;

		/// <summary>
		/// Starts moving to targetPos (anchored position) once delayTime seconds have passed.
		/// </summary>
		public void InterpTo(Vector3 targetPos, float delayTime)
		{
			FromPos = GetComponent<RectTransform>().anchoredPosition;
			ToPos = targetPos;
			InterpStartTime = Time.time + delayTime;
			IsInterpolating = true;
			StartSoundPlayed = false;
		}

		/// <summary>
		/// Scales from fromScale to toScale during the same interpolation as the move.
		/// </summary>
		public void InterpolateScale(Vector3 fromScale, Vector3 toScale)
		{
			FromScale = fromScale;
			ToScale = toScale;
			IsScaling = true;
			transform.localScale = fromScale;
		}

		public void Update()
		{
			if (!IsInterpolating || Time.time < InterpStartTime)
			{
				return;
			}

			if (!StartSoundPlayed)
			{
				StartSoundPlayed = true;
				if (!string.IsNullOrEmpty(SoundEventStart) && ASoundManager.Instance != null)
				{
					ASoundManager.Instance.PlaySoundForEvent(SoundEventStart);
				}
			}

			float t = 1.0f;
			if (InterpDuration > 0.0f)
			{
				t = Mathf.Clamp01((Time.time - InterpStartTime) / InterpDuration);
			}

			GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(FromPos, ToPos, t);
			if (IsScaling)
			{
				transform.localScale = Vector3.Lerp(FromScale, ToScale, t);
			}

			if (t >= 1.0f)
			{
				IsInterpolating = false;
				IsScaling = false;
				if (DestroyAtEnd)
				{
					Destroy(gameObject);
				}
			}
		}
	}
}
