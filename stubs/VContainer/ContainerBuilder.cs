// Stand-in for VContainer.ContainerBuilder: collects the registrations and builds a Container from them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VContainer
{
    public class ContainerBuilder : IContainerBuilder
    {
        internal readonly List<RegistrationBuilder> Registrations = new List<RegistrationBuilder>();
        readonly List<Action<IObjectResolver>> m_BuildCallbacks = new List<Action<IObjectResolver>>();

        public object ApplicationOrigin { get; set; }

        public RegistrationBuilder Register(RegistrationBuilder registrationBuilder)
        {
            Registrations.Add(registrationBuilder);
            return registrationBuilder;
        }

        public RegistrationBuilder Register<T>(Lifetime lifetime) => Register(new RegistrationBuilder(typeof(T), lifetime));

        public RegistrationBuilder Register<TInterface, TImplement>(Lifetime lifetime) where TImplement : TInterface
            => Register(new RegistrationBuilder(typeof(TImplement), lifetime)).As<TInterface>();

        public RegistrationBuilder Register<TInterface>(Func<IObjectResolver, TInterface> implementationConfiguration, Lifetime lifetime)
            => Register(new RegistrationBuilder(typeof(TInterface), lifetime) { Factory = r => implementationConfiguration(r) });

        public RegistrationBuilder RegisterInstance<TInterface>(TInterface instance)
            => Register(new RegistrationBuilder(instance?.GetType() ?? typeof(TInterface), Lifetime.Singleton) { Instance = instance, HasInstance = true }).As(typeof(TInterface));

        public RegistrationBuilder RegisterComponent<TInterface>(TInterface component)
        {
            if (component == null || (component is UnityEngine.Object o && o == null))
                throw new VContainerException(typeof(TInterface), $"Component {typeof(TInterface)} to register is null");
            var b = new RegistrationBuilder(component.GetType(), Lifetime.Singleton) { Instance = component, HasInstance = true, InjectInstance = true };
            b.As(typeof(TInterface));
            if (component.GetType() != typeof(TInterface)) b.As(component.GetType());
            return Register(b);
        }

        public RegistrationBuilder RegisterComponentInHierarchy<T>()
        {
            var origin = ApplicationOrigin as UnityEngine.Component;
            var b = new RegistrationBuilder(typeof(T), Lifetime.Scoped) { InjectInstance = true };
            b.FindInstance = () =>
            {
                var scene = origin != null ? origin.gameObject.scene : UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                foreach (var root in scene.GetRootGameObjects())
                {
                    var found = root.GetComponentInChildren(typeof(T), true);
                    if (found != null) return found;
                }
                throw new VContainerException(typeof(T), $"Component {typeof(T)} is not in this scene {scene.name}");
            };
            return Register(b);
        }

        public void RegisterBuildCallback(Action<IObjectResolver> callback) => m_BuildCallbacks.Add(callback);

        public bool Exists(Type type, bool includeInterfaceTypes = false)
            => Registrations.Any(r => r.ImplementationType == type || (includeInterfaceTypes && r.InterfaceTypes.Contains(type)));

        public IObjectResolver Build() => BuildWith(null);

        /// <summary>
        /// A circular dependency is reported only when Container.Create first builds one of the
        /// types in the cycle. Building the container here does not report it, unlike VContainer,
        /// whose Build checks the registrations for cycles up front and throws at that point.
        /// </summary>
        internal Container BuildWith(Container parent)
        {
            var container = new Container(Registrations, parent, ApplicationOrigin);
            container.InjectRegisteredInstances();
            foreach (var cb in m_BuildCallbacks) cb(container);
            return container;
        }
    }
}
