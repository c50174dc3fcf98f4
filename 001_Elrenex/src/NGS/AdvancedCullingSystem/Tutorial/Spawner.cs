/*
 * Spawns copies of a prefab at this object's position every time the accumulated frame time passes
 * the delay. Each copy gets a random rotation and a uniform scale between 1 and 2.5. The component
 * turns itself off once its spawn counter exceeds the instance limit.
 */
using UnityEngine;

namespace NGS.AdvancedCullingSystem.Tutorial
{

    public class Spawner : MonoBehaviour
    {

        [SerializeField]
        private int _maxInstances = 2000;
        [SerializeField]
        private float _delay = 0.02f;

        [SerializeField]
        private GameObject _prefab;

        int _counter;
        float _timer;

        void Update()
        {
            _timer += Time.deltaTime;
            if (_timer > _delay)
            {
                Spawn();
                // Resetting to zero drops any overshoot, so at most one instance spawns per frame
                // however long the frame was.
                _timer = 0f;
                _counter++;
                if (_counter > _maxInstances)
                {
                    enabled = false;
                }
            }
        }

        void Spawn()
        {
            var go = Instantiate(_prefab);
            go.transform.position = transform.position;
            go.transform.rotation = Random.rotation;
            go.transform.localScale = Vector3.one * Random.Range(1f, 2.5f);
        }

    }

}
