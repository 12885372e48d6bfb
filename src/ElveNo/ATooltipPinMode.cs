/*
 * Chooses whether a tooltip pins immediately or only when it locks.
 */
namespace ElveNo
{
	public enum ATooltipPinMode
	{
		ATPM_PinImmediately,
		ATPM_PinUponLocking
	}
}
