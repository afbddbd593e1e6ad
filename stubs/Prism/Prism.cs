// Stand-in for the parts of the Prism library that CommonModule and VxEvent use (Prism is not
// served here), plus one container for the host's part that hands on to the served Unity.Container.
using Unity;

namespace Prism.Modularity
{
    public interface IModule
    {
        void OnInitialized(Ioc.IContainerProvider containerProvider);
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
    }

    public interface IContainerProvider
    {
    }

    public class UnityContainerRegistry : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer container = new UnityContainer();

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public T Resolve<T>()
        {
            return container.Resolve<T>();
        }
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase
    {
    }
}
