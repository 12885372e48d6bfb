/*
 * Option enums for the container: how to handle duplicate registrations, failed named resolution
 * and unregistered types.
 */
namespace External.TinyIoc
{
	public enum DuplicateImplementationActions
	{
		RegisterSingle,
		RegisterMultiple,
		Fail
	}

	public enum NamedResolutionFailureActions
	{
		AttemptUnnamedResolution,
		Fail
	}

	public enum UnregisteredResolutionActions
	{
		AttemptResolve,
		Fail,
		GenericsOnly
	}
}
