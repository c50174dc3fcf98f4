using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _App.Features.CLIENT.SETUP_CLIENT.Scripts
{
    /// <summary>
    /// Keeps its GameObject alive across scene loads until logout. DestroyAll removes every kept
    /// object except cameras, so the view stays up while the scenes reload; DestroyOldCameraAsync
    /// removes the kept cameras a frame later, once the reloaded scene has its own.
    /// </summary>
    public class DontDestroyKeeper : MonoBehaviour
    {
        private static readonly List<DontDestroyKeeper> s_Kept = new List<DontDestroyKeeper>();

        private bool HoldsCamera => GetComponentInChildren<Camera>(true) != null;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            s_Kept.Add(this);
        }

        private void OnDestroy()
        {
            s_Kept.Remove(this);
        }

        public static void DestroyAll()
        {
            foreach (var keeper in s_Kept.ToArray())
            {
                if (keeper != null && !keeper.HoldsCamera)
                    Destroy(keeper.gameObject);
            }
        }

        public static async void DestroyOldCameraAsync()
        {
            await UniTask.NextFrame();
            foreach (var keeper in s_Kept.ToArray())
            {
                if (keeper != null && keeper.HoldsCamera)
                    Destroy(keeper.gameObject);
            }
        }
    }
}
