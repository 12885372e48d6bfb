/*
 * Key-value pair with an optional timestamp; Key and Value can be changed later, but Timestamp has
 * no setter and is set only by the three-argument constructor.
 */
namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models
{
	public class Entry
	{
		public Entry(string key) =>
			Key = key;

		public Entry(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public Entry(string key, string value, string timestamp)
		{
			Key = key;
			Value = value;
			Timestamp = timestamp;
		}
		public string Key { get; set;}
		public string Value { get; set; }
        public string Timestamp { get; }
	}
}
