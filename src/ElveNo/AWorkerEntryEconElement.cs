using System;

namespace ElveNo
{
	/// <summary>
	/// One output of a worker entry in the city panel: a resource or a good and its quantity.
	/// </summary>
	public class AWorkerEntryEconElement
	{
		public string ID;
		public float Quantity;
		public bool IsGoods;
	}
}
