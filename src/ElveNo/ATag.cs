/// <summary>
/// Global tag class; its nested keyword types are imported by alias in some files.
/// </summary>
public class ATag
{
	public class DataStoreKeyword
	{
	}

	public class DataStoreKeywordCount
	{
	}
}
