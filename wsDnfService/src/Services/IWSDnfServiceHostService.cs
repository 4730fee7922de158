/*
 * Two-call lifecycle for hosting the service: Start, then Stop.
 */
namespace wsDnfService.Services
{
	public interface IWSDnfServiceHostService
	{
		void Start();
		void Stop();
	}
}
