/*
 * Extends the table contract with definition loading and three yes-or-no checks, each taking an
 * array of domains.
 */
namespace wsDnfService
{
	public interface IStoreDatabaseService : IDatabaseService
	{
        void LoadDefinitions();
		bool IsAdBlocker(string[] domains);
		bool IsPornDomain(string[] domains);
		bool IsPhishingDomain(string[] domains);
    }
}
