/*
 * One serializable turn-to-year row: starting turn and year, years per turn, and a BC flag.
 */
using System;

namespace ElveNo
{
    [Serializable]
	public struct ATurnYearConversionEntry
	{
		public int StartingTurnNumber;
		public int StartingYear;
		public int YearsPerTurn;
		public bool IsBC;
	}
}
