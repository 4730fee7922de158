/*
 * Threat update contract: an asynchronous check, a flag showing an update is available, an apply
 * call and a change event.
 */
using Common.Data;
using System;
using System.Threading.Tasks;

namespace wsDnfService.Services
{
	public interface IUpdateService
	{
		event EventHandler<ThreatUpdateEventChangedArgs> ThreatUpdateEventChanged;

		bool IsThreatUpdateAvailable { get; }
		Task CheckThreatUpdate();
		void UpdateThreats();
	}
}
