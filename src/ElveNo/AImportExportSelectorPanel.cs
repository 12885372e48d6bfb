using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Picks the goods to import into or export from a city for one trade entry.
	/// </summary>
	public class AImportExportSelectorPanel : ADialogBase
	{
		public void Setup(List<string> possibleGoods, bool forImport, ACity city, int tradeEntryIndex)
		{
			throw new NotImplementedException("unwritten: AImportExportSelectorPanel.Setup");
		}
	}
}
