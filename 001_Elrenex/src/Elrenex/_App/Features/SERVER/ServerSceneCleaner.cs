using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Elrenex._App.Features.SERVER
{
    public static class ServerSceneCleaner
    {
    // Xóa tất cả GameObject trong scene nếu nó và children đều không có Collider
        public static void DestroyNonColliderObjectInScene(string sceneName)
        {
            // Only loaded scenes are processed; an empty name or an unloaded scene does nothing
            // but return or warn.
            if (string.IsNullOrEmpty(sceneName)) return;

            var scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.isLoaded)
            {
                Debug.LogWarning($"Scene '{sceneName}' is not loaded!");
                return;
            }

            GameObject[] roots = scene.GetRootGameObjects();
            int destroyed = 0;

            foreach (var root in roots)
            {
                // Each root is handled separately; a root with no collider anywhere in its tree is
                // destroyed.
                DestroyRecursively(root.transform, ref destroyed);
            }

            Debug.Log($"Destroyed {destroyed} objects without colliders in scene '{sceneName}'");
        }

        // Hàm đệ quy: trả về true nếu t hoặc bất kỳ con nào của nó có Collider
        private static bool DestroyRecursively(Transform t, ref int destroyed)
        {
            bool currentHasCollider = t.GetComponent<Collider>() != null;
            bool childHasCollider = false;

            // đệ quy các con trước
            foreach (Transform child in t)
            {
                if (DestroyRecursively(child, ref destroyed))
                    childHasCollider = true;
            }

            // Nếu cả current và cha con đều không có collider → destroy
            if (!currentHasCollider && !childHasCollider)
            {
                // Destroy is deferred to the end of the frame, so the traversal still sees this
                // object. A parent is only destroyed when no child was kept, so kept children are
                // never removed with it.
                Object.Destroy(t.gameObject);
                // The count includes descendants that were counted separately, so one dead subtree
                // of three objects adds 3.
                destroyed++;
                return false;
            }

            return true;
        }
    }
}
