// Stand-in for VContainer.IContainerBuilder: collects registrations; the registration forms the code calls.
using System;

namespace VContainer
{
    /// <summary>
    /// In VContainer the typed Register, RegisterInstance and RegisterComponent forms are extension
    /// methods, not interface members.
    /// </summary>
    public interface IContainerBuilder
    {
        object ApplicationOrigin { get; set; }
        RegistrationBuilder Register(RegistrationBuilder registrationBuilder);
        RegistrationBuilder Register<T>(Lifetime lifetime);
        RegistrationBuilder Register<TInterface, TImplement>(Lifetime lifetime) where TImplement : TInterface;
        RegistrationBuilder Register<TInterface>(Func<IObjectResolver, TInterface> implementationConfiguration, Lifetime lifetime);
        RegistrationBuilder RegisterInstance<TInterface>(TInterface instance);
        RegistrationBuilder RegisterComponent<TInterface>(TInterface component);
        RegistrationBuilder RegisterComponentInHierarchy<T>();
        void RegisterBuildCallback(Action<IObjectResolver> callback);
        bool Exists(Type type, bool includeInterfaceTypes = false);
    }
}
