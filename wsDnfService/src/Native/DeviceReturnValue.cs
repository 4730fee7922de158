/*
 * Three device states stored in a 16-bit value: not found (0), disabled, enabled.
 */
namespace wsDnfService.Native
{
	public enum DeviceReturnValue : ushort
	{
		notfound = 0,
		disabled = 1,
		enabled = 2
	}
}
