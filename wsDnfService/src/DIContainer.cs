/*
 * Implements the service container on LightInject, with property injection turned off so services
 * get their dependencies only through constructors.
 */
using LightInject;

namespace wsDnfService
{
    /// <summary>
    /// <see cref="IDIContainer"/> on LightInject, with constructor injection only.
    /// </summary>
    public class DIContainer : IDIContainer
    {
        private readonly ServiceContainer mContainer = new ServiceContainer(new ContainerOptions { EnablePropertyInjection = false });

        public void Register<TContract, TImplementation>()
            where TImplementation : TContract
        {
            // LightInject creates a new instance on each resolve for a plain Register.
            mContainer.Register<TContract, TImplementation>();
        }

        public void RegisterSingleton<TContract, TImplementation>()
            where TImplementation : TContract
        {
            // One instance for the life of this container; a later registration for the same
            // contract replaces it, as the test fixture's camera override relies on.
            mContainer.RegisterSingleton<TContract, TImplementation>();
        }

        public T GetService<T>()
        {
            return mContainer.GetInstance<T>();
        }
    }
}
