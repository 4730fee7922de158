/*
 * Four access outcomes backed by int, with UNSET as the zero default.
 */
namespace wsDnfService.Services.Protection
{
	public enum ACCESS_TYPE : int
	{
		UNSET,
		BLOCKED,
		ALLOWED,
		IMAGE_FORMAT
	}
}
