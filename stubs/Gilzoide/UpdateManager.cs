// Stand-in for Gilzoide Update Manager's UpdateManager: one object that calls every registered IUpdatable each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Gilzoide.UpdateManager
{
    public class UpdateManager : MonoBehaviour
    {
        private static UpdateManager _instance;
        private readonly List<IUpdatable> _updatables = new List<IUpdatable>();

        public static UpdateManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("UpdateManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<UpdateManager>();
                }
                return _instance;
            }
        }

        public void Register(IUpdatable updatable)
        {
            if (!_updatables.Contains(updatable)) _updatables.Add(updatable);
        }

        public void Unregister(IUpdatable updatable) => _updatables.Remove(updatable);

        private void Update()
        {
            foreach (var updatable in _updatables.ToArray()) updatable.ManagedUpdate();
        }
    }
}
