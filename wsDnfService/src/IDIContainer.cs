/*
 * Registers contract-to-implementation pairs, whose constraints force each implementation to be
 * assignable to its contract, and resolves services by type.
 */
namespace wsDnfService
{
	public interface IDIContainer
	{
		void Register<TContract, TImplementation>()
			where TImplementation : TContract;
		void RegisterSingleton<TContract, TImplementation>()
			where TImplementation : TContract;
		T GetService<T>();
	}
}
