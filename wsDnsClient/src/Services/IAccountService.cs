/*
 * Account actions exposed as awaitable tasks with no result value, plus a plain event for
 * reporting that an action has finished.
 */
using Common.Data;
using System;
using System.Threading.Tasks;

namespace wsDnsClient.Services
{
    public interface IAccountService
    {
        event EventHandler NotifyOnActionCompleted;
        Task StartTrial();
        Task Activate(string email, string password);
        Task Deactivate();
        Task ChangePassword(string email, string password, string newPassword);


    }
}
