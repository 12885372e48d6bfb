/*
 * Pairs an entity with a position offset stored as a Unity vector.
 */
using UnityEngine;

namespace ElveNo {
	public class AEntitySocket {
		public Vector3 Offset;
		public AEntity Entity;
	}
}
