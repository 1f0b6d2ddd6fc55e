// Stand-in for Prism's container abstraction (Prism.Ioc): what modules and views resolve through.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<T>(T instance);
    }

    /// <summary>
    /// One container seen from both sides: the registry the start and the modules fill, and the
    /// provider they resolve from.
    /// </summary>
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    /// <summary>
    /// The container of the running program, for the pieces that XAML creates (view models, region
    /// views) and so cannot be handed one.
    /// </summary>
    public static class ContainerLocator
    {
        public static IContainerExtension Container { get; private set; }

        public static void SetContainer(IContainerExtension container)
        {
            Container = container;
        }
    }
}
