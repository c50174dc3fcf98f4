/*
 * Supplies the per-type object pool shared by the screen and sheet managers. Hidden elements are
 * deactivated and parked under a child container object, up to maxPoolSizePerType per type; extra
 * ones are destroyed. TryDequeueFromPool hands pooled elements back and skips destroyed ones. A
 * coroutine started in Awake regularly purges destroyed entries and trims queues to the cap, so
 * subclasses that override Awake must call the base version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TORREBEX.UI.Components;
using Elrenex.Core.Log;
using UnityEngine;

namespace TORREBEX.UI.Management
{
    public abstract class UIManagerBase<TElement> : MonoBehaviour where TElement : UIBase
    {
        [SerializeField] protected int maxPoolSizePerType = 5;
        [SerializeField] protected float cleanupInterval = 60f;

        /// <summary>
        /// Holds one FIFO queue per element type, so the oldest pooled element is reused first.
        /// </summary>
        protected readonly Dictionary<Type, Queue<TElement>> elementPool = new();
        private Coroutine cleanupCoroutine;
        private Transform poolContainerTransform;

        protected virtual void Awake()
        {
            EnsurePoolContainer();
            StartCleanup();
        }

        private void EnsurePoolContainer()
        {
            if (poolContainerTransform != null)
            {
                return;
            }

            // Named after the concrete manager type, for example "SheetManager_Pool", and kept
            // under the manager so it is destroyed along with it.
            var poolObject = new GameObject($"{GetType().Name}_Pool");
            poolContainerTransform = poolObject.transform;
            poolContainerTransform.SetParent(transform, false);
        }

        protected void EnqueueToPool(Type type, TElement element)
        {
            // Unity's overloaded null check also catches elements whose GameObject was already
            // destroyed.
            if (element == null || element.gameObject == null)
            {
                return;
            }

            if (!elementPool.ContainsKey(type))
            {
                elementPool[type] = new Queue<TElement>();
            }

            var queue = elementPool[type];
            // With the default cap of 5, a sixth element of the same type is destroyed instead of
            // pooled.
            if (queue.Count < maxPoolSizePerType)
            {
                element.gameObject.SetActive(false);
                // Falls back to the manager itself if the container was never created.
                element.transform.SetParent(poolContainerTransform != null ? poolContainerTransform : transform, false);
                queue.Enqueue(element);
            }
            else
            {
                Destroy(element.gameObject);
            }
        }

        protected bool TryDequeueFromPool(Type type, out TElement element)
        {
            element = null;
            if (!elementPool.TryGetValue(type, out var queue))
            {
                return false;
            }

            // Destroyed entries are discarded as they are met; when the method returns false,
            // element must not be used.
            while (queue.Count > 0)
            {
                element = queue.Dequeue();
                if (element != null && element.gameObject != null)
                {
                    return true;
                }
            }

            return false;
        }

        private void StartCleanup()
        {
            // Stopping any running loop first keeps repeated calls from stacking cleanup
            // coroutines.
            if (cleanupCoroutine != null)
            {
                StopCoroutine(cleanupCoroutine);
            }
            cleanupCoroutine = StartCoroutine(CleanupRoutine());
        }

        private IEnumerator CleanupRoutine()
        {
            while (true)
            {
                // cleanupInterval is read on every pass, so a changed value applies from the next
                // wait.
                yield return new WaitForSeconds(cleanupInterval);
                CleanupPool();
            }
        }

        protected void CleanupPool()
        {
            // Iterates over a copy because each pass assigns elementPool[type], which would break
            // enumeration of the dictionary itself.
            foreach (var pool in elementPool.ToList())
            {
                var type = pool.Key;
                var queue = pool.Value;

                var validQueue = new Queue<TElement>();
                while (queue.Count > 0)
                {
                    var element = queue.Dequeue();
                    if (element != null && element.gameObject != null)
                    {
                        validQueue.Enqueue(element);
                    }
                }

                // Trims from the front, so the oldest elements are destroyed first; this matters
                // when a queue holds more than the cap, for example after maxPoolSizePerType is
                // lowered.
                while (validQueue.Count > maxPoolSizePerType)
                {
                    var element = validQueue.Dequeue();
                    if (element != null && element.gameObject != null)
                    {
                        Destroy(element.gameObject);
                    }
                }

                elementPool[type] = validQueue;
            }
        }
    }
}
