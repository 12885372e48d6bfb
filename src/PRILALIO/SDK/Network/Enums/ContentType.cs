namespace PRILALIO.SDK.Network.Enums
{
	/// <summary>
	/// Content types a request can declare; ContentTypeExtensionMethods maps them to MIME strings.
	/// </summary>
	public enum ContentType
	{
		Text,
		HTML,
		JPEG,
		PNG,
		MPEG,
		OGG,
		Audio,
		MP4,
		Application,
		JSON,
		Javascript,
		ECMAScript,
		OctetStream,
		Zip,
		Undefined
	}
}
