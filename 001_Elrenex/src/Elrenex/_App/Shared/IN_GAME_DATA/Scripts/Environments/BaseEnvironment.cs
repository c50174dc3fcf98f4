/*
 * Holds the shared state of a loaded environment: its data, its controller, a map of categories
 * keyed by TypeEnvironment, and an Addressables scene handle. Subclasses fill the data and
 * controller in Setup, and the accessors below only return what is stored.
 */
using System.Collections.Generic;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public abstract class BaseEnvironment : MonoBehaviour, IEnvironment
    {
        protected EnvironmentData environmentData;
        protected IEnvironmentController environmentController;
        protected Dictionary<TypeEnvironment, IEnvironmentCategory> _categories = new();
        protected AsyncOperationHandle<SceneInstance> scene;

        public abstract void Setup(EnvironmentData environmentData);

        public EnvironmentData EnvironmentData => environmentData;
        public IEnvironmentController EnvironmentController => environmentController;
        public Dictionary<TypeEnvironment, IEnvironmentCategory> Categories => _categories;

        /// <summary>
        /// Dereferences environmentData, so Setup has to run before this is called.
        /// </summary>
        public bool CheckDefault() => environmentData.IsDefault;

        public IEnvironmentController GetEnvironmentController()
        {
            return environmentController;
        }

        /// <summary>
        /// Returns the stored scene handle itself, not a numeric identifier.
        /// </summary>
        public AsyncOperationHandle<SceneInstance> GetId()
        {
            return scene;
        }
    }
}
