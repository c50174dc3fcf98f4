using System;
using System.Collections.Generic;
using System.IO;
using Elrenex.Core.Addressable;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Datas;
using Elrenex.Shared.LocalObject;
using Elrenex.Tests.C;
using Elrenex.Tests.U;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J88 local objects: in a joined world, a loaded layout makes the in-game scene's LocalObjectManager build
    /// one local object per entity of the current environment, with its component objects, parented by parentId and
    /// registered for events.</summary>
    [Collection("U")]
    public class LocalObjectTests
    {
        static JObject Transform(float x) => JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Transform, Elrenex.Core"", ""id"": ""t" + x + @""",
            ""position"": { ""x"": " + x + @", ""y"": 0, ""z"": 0 }, ""rotation"": { ""x"": 0, ""y"": 0, ""z"": 0 }, ""scale"": { ""x"": 1, ""y"": 1, ""z"": 1 },
            ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }");

        [Fact]
        public void J88_loaded_layout_builds_the_local_objects_of_the_current_environment() => InGameFixture.Play(ui =>
        {
            var manager = UiFixture.Shown<LocalObjectManager>();
            var events = UiFixture.Shown<GameEventManager>();
            var loader = RootLifeTimeScope.Instance.Container.Resolve<MultiProjectAddressableLoader>();
            try
            {
                // The world's "props" catalog holds the lamp's visual.
                File.WriteAllBytes(Path.Combine(ui.Folder, "Lamp.prefab"), new byte[64]);
                loader.RegisterCatalogAlias(ui.Folder, "props");
                var layout = new RoomLayoutData
                {
                    Entities = new List<EntityData>(),
                    Environments = new List<EnvironmentData>
                    {
                        new EnvironmentData { Id = "day", Entities = new List<EntityData>
                        {
                            new EntityData { Id = "table", Name = "Table", Components = new[] { Transform(2) } },
                            null, // a missing entity is skipped
                            new EntityData { Id = "cup", Name = "Cup", ParentId = "table", Components = new[] { Transform(1) } },
                            new EntityData { Id = "lamp", Name = "Lamp", Resource = new ResourceData { key = "Lamp", version = "props" }, Components = new[] { Transform(5) } },
                        } },
                        new EnvironmentData { Id = "night", Entities = new List<EntityData> { new EntityData { Id = "moon", Name = "Moon", Components = new JObject[0] } } },
                    }
                };
                InGameFixture.Loaded(layout);
                ParentObjectEventController lamp = null;
                ui.Until(() => events.GetObjectById("lamp", out lamp) && lamp.transform.Find("Visual") != null, 10, "lamp with its visual");

                Assert.True(events.GetObjectById("table", out var table));
                Assert.True(events.GetObjectById("cup", out var cup));
                Assert.False(events.GetObjectById("moon", out _));
                Assert.Same(manager.LocalObjectsParent, table.transform.parent);
                Assert.Same(table.transform, cup.transform.parent);
                Assert.Equal(new Vector3(2, 0, 0), table.transform.localPosition);
                Assert.Equal(new Vector3(3, 0, 0), cup.transform.position);
                Assert.NotNull(cup.GetComponentInChildren<TransformComponentController>());
                // The downloaded visual is put under its object before the components are built from the layout.
                Assert.Equal(new Vector3(5, 0, 0), lamp.transform.localPosition);
            }
            finally
            {
                // The engine's catalogs are global: later tests must not find this one's "Lamp".
                loader.UnloadAllCatalogs();
            }
        });
    }
}
