/*
 * Anything that can be made to leave a hold zone.
 */
namespace Zalritor
{
	public interface IPassenger
	{
		void jumpOutOfHoldZone(bool doRemoveFromList = true);
	}
}
