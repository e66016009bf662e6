/*
 * Mirrors the inventory view's open state onto a child Animator's InventoryOpen bool, and listens
 * for the toggle event only while this object is enabled.
 */
using PeglinUI;
using UnityEngine;

namespace UI
{
    public class DeckButton : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so that each toggle skips the string lookup.
        /// </summary>
        private static readonly int InventoryOpen = Animator.StringToHash("InventoryOpen");

        private Animator _anim;
        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
        }

        private void OnEnable()
        {
            InventoryViewController.onInventoryViewToggled += InventoryViewToggled;
        }


        private void OnDisable()
        {
            InventoryViewController.onInventoryViewToggled -= InventoryViewToggled;
        }

        private void InventoryViewToggled(bool open)
        {
            _anim.SetBool(InventoryOpen, open);
        }
    }
}
