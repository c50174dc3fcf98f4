/*
 * Component exposing a public delegate that hands a Transform to subscribers.
 */
using System;
using UnityEngine;

namespace UpdateManagerTest
{
    public class UpdateBase : MonoBehaviour
    {
        public Action<Transform> OnTransformUpdate;
    }
}
