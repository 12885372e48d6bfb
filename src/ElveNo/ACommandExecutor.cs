using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Holds the listeners (objects with ICommandListener) summoned by this object.
	/// </summary>
	public class ACommandExecutor : MonoBehaviour
	{
		public List<ICommandListener> Listeners = new List<ICommandListener>();

		public void AddListener(GameObject listenerObj)
		{
			if(listenerObj == null)
			{
				return;
			}
			ICommandListener listener = listenerObj.GetComponent<ICommandListener>();
			if(listener != null && !Listeners.Contains(listener))
			{
				Listeners.Add(listener);
			}
		}
	}
}
