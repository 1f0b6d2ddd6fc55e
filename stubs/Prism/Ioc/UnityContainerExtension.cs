// Stand-in for Prism.Unity's container extension: Prism's registry and provider handed on to Unity.
using System;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public class UnityContainerExtension : IContainerExtension
    {
        public IUnityContainer Instance { get; }

        /// <summary>
        /// Registers itself as the provider, registry and extension, so that what the container
        /// builds may ask for any of them.
        /// </summary>
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            Instance.RegisterInstance<IContainerExtension>(this);
            Instance.RegisterInstance<IContainerProvider>(this);
            Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Instance.RegisterInstance<T>(instance);
            return this;
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        public T Resolve<T>()
        {
            return Instance.Resolve<T>();
        }
    }
}
