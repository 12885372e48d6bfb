using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One log line shown by ALoggerOutputPanel: the entry, its display object and when it was shown.
	/// </summary>
	public class ALogDisplayEntry
	{
		public float OriginTimestamp;
		public GameObject Display;
		public ALoggerEntry Entry;
	}
}
