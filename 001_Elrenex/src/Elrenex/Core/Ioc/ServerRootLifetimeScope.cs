/*
 * Publishes a server-side scope as a static Instance and keeps it alive across scene loads. Its
 * container registers one RoomLayoutData singleton, built by the container itself.
 */
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Elrenex.Core.Ioc
{
    public class ServerRootLifetimeScope : LifetimeScope
    {
        public static ServerRootLifetimeScope Instance;
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(this);
            Instance = this;
        }

        protected override void Configure(global::VContainer.IContainerBuilder builder)
        {
            builder.Register<RoomLayoutData>(Lifetime.Singleton);
        }
    }
}
