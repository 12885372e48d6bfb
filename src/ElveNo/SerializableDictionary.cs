using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElveNo
{
	/// <summary>
	/// A Dictionary that the save formatters and snapshots can store.
	/// </summary>
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public SerializableDictionary() : base()
		{
		}

		public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{
		}

#pragma warning disable SYSLIB0051
		protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
#pragma warning restore SYSLIB0051
	}
}
