/*
 * Pads an id to seven digits, so 42 becomes "local_0000042".
 */
using UnityEngine;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	internal static class LocalPlaysetKeyExtensions
	{
		public static string GetLocalPlaysetKey(this int id)
		{
			return $"local_{id:0000000}";
		}
	}
}
