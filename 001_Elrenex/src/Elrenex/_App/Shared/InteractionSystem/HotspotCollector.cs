/*
 * Finds the hotspot a hand should target each time UpdateHotspot is called and tracks it as
 * CurrentHotspot. It overlaps a capsule between two transforms in the runner's physics scene and
 * keeps trigger colliders that pass the tag filters and carry a Hotspot. It then narrows these to
 * the highest HighlightPriority. Among them the nearest free hotspot wins, and the nearest
 * occupied one is the fallback. UpdateHighlight moves the highlight from CurrentHotspot to the
 * winner, and DisableHighlight stops it and clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Collects Hotspots within a defined region and selects the nearest hotspot.
    /// </summary>
    /// <remarks>
    /// The main purpose of this class is to collect hotspots in a region defined by a capsule. 
    /// </remarks>
    public class HotspotCollector : NetworkBehaviour
    {
        #region Hotspots
        /// <summary>
        /// List reference to list holding all updated hotspots.
        /// </summary>
        private List<Hotspot> _hotspots = new(capacity: 16);

        /// <summary>
        /// Last hotspot passed to UpdateHighlight; it can be a hotspot another tool already holds
        /// when no free one was in range.
        /// </summary>
        public Hotspot CurrentHotspot { get; protected set; }

        #endregion
        [SerializeField]
        private Transform CollectionCenterDown;
        [SerializeField]
        private Transform CollectionCenterUp;
        /// <summary>
        /// Radius of the capsule swept between CollectionCenterDown and CollectionCenterUp in
        /// OverlapCapsule.
        /// </summary>
        public float CollectionRadius;
        /// <summary>
        /// Layer of the interactible.
        /// </summary>
        [SerializeField]
        private LayerMask LayerMask;

        /// <summary>
        /// Tags allowd to find.
        /// </summary>
        [SerializeField]
        private List<string> AllowedHotspotTags;

        /// <summary>
        /// Tags not allowd to find.
        /// </summary>
        [SerializeField]
        private List<string> DisallowedHotspotTags;

        /// <summary>
        /// Cached hotspot collider.
        /// </summary>
        private Collider[] _hotspotColliders = new Collider[16];
        /// <summary>
        /// Temp tag.
        /// </summary>
        private string _compareTag;

        #region Query
        /// <summary>
        /// Closest Hotspot.
        /// </summary>
        private Hotspot _closestHotspot;

        /// <summary>
        /// Nearest hotspot already held by a tool, used only when no free hotspot qualifies.
        /// </summary>
        private Hotspot _closestOccupiedHotspot;
        #endregion
        #region Debug
        /// <summary>
        /// When false, CurrentHotspot is still tracked but highlights are neither started nor
        /// stopped.
        /// </summary>
        public bool ShowHighlight = true;
        #endregion

        private void Awake()
        {
            // A missing end falls back to this transform; with both ends missing the capsule
            // collapses to a sphere around the object.
            if (CollectionCenterDown == null)
            {
                CollectionCenterDown = transform;
            }

            if (CollectionCenterUp == null)
            {
                CollectionCenterUp = transform;
            }
        }

        public void DisableHighlight()
        {
            if (CurrentHotspot != null)
            {
                StopHighlight(CurrentHotspot);
                CurrentHotspot = null;
            }
        }

        public virtual void UpdateHotspot()
        {
            // Cleared first so no earlier result survives; the early return below skips
            // UpdateHighlight and leaves CurrentHotspot as it was.
            _closestHotspot = null;
            _closestOccupiedHotspot = null;

            _hotspots.Clear();

            if (Runner == null)
            {
                return;
            }

            // Non-allocating query into the shared 16-slot buffer: overlaps beyond 16 are cut off,
            // and count tells how many entries are valid for this call.
            int count = Runner.GetPhysicsScene().OverlapCapsule(
                CollectionCenterDown.position,
                CollectionCenterUp.position,
                CollectionRadius,
                _hotspotColliders,
                LayerMask.value,
                QueryTriggerInteraction.Collide
            );

            if (count > 0)
            {
                int highestPriority = int.MinValue;
                for (int i = 0; i < count; i++)
                {
                    // Only trigger colliders are considered, so solid colliders on the same layers
                    // are skipped.
                    if (_hotspotColliders[i].isTrigger)
                    {
                        // Tag checks run only when at least one list has entries. For example,
                        // with Allowed {"A"} and Disallowed {"B"}, a collider tagged "C" fails the
                        // allowed check and is skipped.
                        if ((AllowedHotspotTags is not null && AllowedHotspotTags.Count > 0) ||
                            (DisallowedHotspotTags is not null && DisallowedHotspotTags.Count > 0))
                        {
                            _compareTag = _hotspotColliders[i].tag;

                            if ((AllowedHotspotTags is not null && AllowedHotspotTags.Count > 0 && !AllowedHotspotTags.Contains(_compareTag)) ||
                                (DisallowedHotspotTags is not null && DisallowedHotspotTags.Count > 0 && DisallowedHotspotTags.Contains(_compareTag)))
                            {
                                continue;
                            }
                        }

                        if (_hotspotColliders[i].TryGetComponent<Hotspot>(out Hotspot newHotspot))
                        {
                            _hotspots.Add(newHotspot);
                            highestPriority = Mathf.Max(highestPriority, newHotspot.HighlightPriority);
                        }
                    }
                }

                // Example: priorities 0, 2 and 2 give highestPriority 2, so the hotspot with 0 is
                // removed; if nothing was added, the list is already empty.
                _hotspots.RemoveAll(item => item.HighlightPriority != highestPriority);
                float minDistance = float.MaxValue, minDistanceOccupied = float.MaxValue;
                foreach (Hotspot hotspot in _hotspots)
                {
                    // Distance is measured from the lower capsule end as a squared length, which
                    // keeps the ordering.
                    float distance = (hotspot.transform.position - CollectionCenterDown.position).sqrMagnitude;
                    // Strict less-than means the earlier entry wins a tie.
                    if (!hotspot.IsInteracting && distance < minDistance)
                    {
                        minDistance = distance;
                        _closestHotspot = hotspot;
                    }
                    else if (hotspot.IsInteracting && distance < minDistanceOccupied)
                    {
                        minDistanceOccupied = distance;
                        _closestOccupiedHotspot = hotspot;
                    }
                }
            }

            // Fallback if we could not find a free hotspot.
            if (_closestHotspot == null)
            {
                // Stays null when nothing qualifies, so UpdateHighlight then stops the current
                // highlight and clears CurrentHotspot.
                _closestHotspot = _closestOccupiedHotspot;
            }

            UpdateHighlight(_closestHotspot);
        }

        private void UpdateHighlight(Hotspot newHotspot)
        {
            // Acts only on a change, so calling this every update does not restart an existing
            // highlight.
            if (newHotspot != CurrentHotspot)
            {
                if (newHotspot != null)
                {
                    StartHiglight(newHotspot);
                }

                if (CurrentHotspot != null)
                {
                    StopHighlight(CurrentHotspot);
                }

                CurrentHotspot = newHotspot;
            }
        }

        private void StartHiglight(Hotspot hotspot)
        {
            if (!ShowHighlight) return;
            hotspot.StartHighlight();
        }

        private void StopHighlight(Hotspot hotspot)
        {
            if (!ShowHighlight) return;
            hotspot.StopHighlight();
        }
    }
} // namespace Elrenex._App.Shared.InteractionSystem
