using UnityEngine;

namespace ElveNo
{
	// Makes this object orbit around a connected parent.
	// Should be attached to any object with transform.localPosition!=0.
	public class AOrbiter : MonoBehaviour
	{
		public float Period = 0;
		public float Distance = 0;
		public float OffsetFrac = 0;
		protected float StartTime;

		void Start ()
		{
			StartTime = Time.fixedTime;
		}
		
		void Update ()
		{
			ALogger.LogSpamStatus("UPDATE BEGIN AOrbiter");

			// A zero Period would divide by zero below, so the object is simply left where it is.
			if (Period == 0)
			{
				ALogger.LogSpamStatus("UPDATE END A AOrbiter");
				return;
			}

			// Time.fixedTime advances in physics steps, so the orbit moves in steps at the fixed
			// rate, not smoothly every frame.
			float AnimFrac = (Time.fixedTime - StartTime) / Period;
			// Keeps only the fraction of the current lap plus the offset. For example, 2.25 laps
			// with OffsetFrac 0.5 gives 0.75, which is 270 degrees.
			AnimFrac = AnimFrac + OffsetFrac - Mathf.Floor(AnimFrac);

			// Needs a parent; the circle is centred on the parent's world position.
			Vector3 vNewPos = ComputeOrbitPos(AnimFrac, transform.parent.transform.position);
			transform.position = vNewPos;

			ALogger.LogSpamStatus("UPDATE END A AOrbiter");
		}

		protected Vector3 ComputeOrbitPos(float periodFrac, Vector3 centerPos)
		{
			// Compute the angle based on time.
			float fDegrees = periodFrac * 360;
			
			// Create and return the new sibling location.
			Vector3 vNewPos = Vector3.zero;

			// Use the existing height.
			vNewPos.y = this.transform.position.y;
			
			// Create a rotation between center and orbit.
			Quaternion q = Quaternion.Euler(0, fDegrees, 0);
			Vector3 vDirection = new Vector3(this.Distance, 0, 0);
			vDirection = q * vDirection;
			vNewPos.x = vDirection.x + centerPos.x;
			vNewPos.z = vDirection.z + centerPos.z;

			return vNewPos;
		}
	}
}
