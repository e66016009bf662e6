/*
 * Mirrors the map preview's open state onto a child Animator's MapOpen bool, and subscribes to the
 * toggle event only while enabled.
 */
using Map.MinimapView;
using PeglinUI;
using UnityEngine;

namespace UI
{
    public class MapButton : MonoBehaviour
    {
        /// <summary>
        /// Parameter hash computed once and shared by all instances.
        /// </summary>
        private static readonly int MapOpen = Animator.StringToHash("MapOpen");

        private Animator _anim;
        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
        }

        private void OnEnable()
        {
            MapPreviewOpenClose.onMapPreviewToggled += MapPreviewToggled;
        }


        private void OnDisable()
        {
            MapPreviewOpenClose.onMapPreviewToggled -= MapPreviewToggled;
        }

        private void MapPreviewToggled(bool open)
        {
            _anim.SetBool(MapOpen, open);
        }
    }
}
