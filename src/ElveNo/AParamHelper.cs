using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElveNo
{
	/// <summary>
	/// Parameters given as "key:value" strings (a bare "key" is a true flag), looked up by key.
	/// Only Params is saved; the lookup is rebuilt from it when needed.
	/// </summary>
	[Serializable]
	public class AParamHelper
	{
		public List<string> Params = new List<string>();

		[NonSerialized]
		protected Dictionary<string, string> ParsedParams = null;

		public void ParseParams(List<string> rawParams, bool warnOnDuplicates)
		{
			Params = rawParams != null ? new List<string>(rawParams) : new List<string>();
			ParsedParams = new Dictionary<string, string>();
			foreach (string raw in Params)
			{
				if (string.IsNullOrEmpty(raw))
				{
					continue;
				}
				string key = raw;
				string val = "";
				int idx = raw.IndexOf(':');
				if (idx >= 0)
				{
					key = raw.Substring(0, idx);
					val = raw.Substring(idx + 1);
				}
				if (ParsedParams.ContainsKey(key))
				{
					if (warnOnDuplicates)
					{
						ALogger.LogWarningFormat("AParamHelper: duplicate param {0}", key);
					}
					continue;
				}
				ParsedParams.Add(key, val);
			}
		}

		protected Dictionary<string, string> GetParsedParams()
		{
			if (ParsedParams == null)
			{
				ParseParams(Params, false);
			}
			return ParsedParams;
		}

		public List<string> GetParamKeysStartingWith(string keyRoot)
		{
			List<string> retval = new List<string>();
			foreach (string key in GetParsedParams().Keys)
			{
				if (key.StartsWith(keyRoot, StringComparison.Ordinal))
				{
					retval.Add(key);
				}
			}
			return retval;
		}

		/// <summary>
		/// The value of the param, or null when it is absent.
		/// </summary>
		public string GetStringParam(string key)
		{
			string val;
			if (GetParsedParams().TryGetValue(key, out val))
			{
				return val;
			}
			return null;
		}

		/// <summary>
		/// True for a bare key, "true" or a non-zero number; false when absent.
		/// </summary>
		public bool GetBoolParam(string key)
		{
			string val = GetStringParam(key);
			if (val == null)
			{
				return false;
			}
			if (val.Length == 0)
			{
				return true;
			}
			bool b;
			if (bool.TryParse(val, out b))
			{
				return b;
			}
			float f;
			if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				return f != 0.0f;
			}
			return false;
		}

		protected float GetFloatParam(string key, float defaultVal = 0.0f)
		{
			string val = GetStringParam(key);
			float f;
			if (val != null && float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				return f;
			}
			return defaultVal;
		}

		public int GetFloatParamAsInt(string key)
		{
			return (int)GetFloatParam(key);
		}
	}
}
