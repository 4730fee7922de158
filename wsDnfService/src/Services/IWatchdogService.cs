/*
 * Declares a single Start entry point and no matching stop.
 */
namespace wsDnfService.Services
{
	public interface IWatchdogService
	{
		void Start();
	}
}
