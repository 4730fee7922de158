/*
 * Account contract: login, token refresh, password change, trial, activation and deactivation, all
 * asynchronous with ServiceResult outcomes, plus an event carrying AccountMetadata when the
 * account state changes.
 */
using Common.Data;
using System;
using System.Threading.Tasks;

namespace wsDnfService.Services
{
	public interface IAccountService
	{
		event EventHandler<AccountMetadata> AccountStateChanged;
		Task<ServiceResult> Login(string user, string password);
		Task<bool> RefreshTokenIfNeeded();
		Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword);
		Task<ServiceResult> StartTrial(string userid);
		Task<ServiceResult> Activate(string userid, string email, string password);
		Task<ServiceResult> Deactivate(string userid);

		Task Update();
	}
}
