using Unity;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Unity
{
    /// <summary>
    /// Holds the application's Unity container; the application registers its types in Container.
    /// </summary>
    public static class ContainerBootstrapper
    {
        public static IUnityContainer Container { get; } = new UnityContainer();

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }
    }
}
