/*
 * On each enable, sets the sprite and animator controller on this GameObject to match the class
 * stored in the Cruciball manager asset. Each class has a base sprite and controller assigned in
 * the inspector, and Peglin and any class without its own case use the Peglin pair.
 */
using Cruciball;
using Peglin.ClassSystem;
using UnityEngine;

namespace Peglin
{
    public class PeglinClassAnimationSwitcher : MonoBehaviour
    {
        [Header("Parameters")]
        public RuntimeAnimatorController peglinAnimationController;
        public RuntimeAnimatorController balladinAnimationController;
        public RuntimeAnimatorController roundrelAnimationController;
        public RuntimeAnimatorController spinventorAnimationController;
        public Sprite peglinBaseSprite;
        public Sprite balladinBaseSprite;
        public Sprite roundrelBaseSprite;
        public Sprite spinventorBaseSprite;

        [Header("Scriptable Object Refs")]
        public CruciballManager cruciballManager;

        private void OnEnable()
        {
            // Both components must be on this same GameObject; if either is missing, GetComponent
            // returns null and the assignments below throw.
            var animator = GetComponent<Animator>();
            var spriteRenderer = GetComponent<SpriteRenderer>();

            // Runs in OnEnable, so the class is read again each time the object is re-enabled.
            switch (cruciballManager.currentClass)
            {
                case Class.Balladin:
                    spriteRenderer.sprite = balladinBaseSprite;
                    animator.runtimeAnimatorController = balladinAnimationController;
                    break;
                case Class.Roundrel:
                    spriteRenderer.sprite = roundrelBaseSprite;
                    animator.runtimeAnimatorController = roundrelAnimationController;
                    break;
                case Class.Spinventor:
                    spriteRenderer.sprite = spinventorBaseSprite;
                    animator.runtimeAnimatorController = spinventorAnimationController;
                    break;
                case Class.Peglin:
                // default shares the Peglin branch, so a class value without its own case still
                // gets a valid sprite and controller.
                default:
                    spriteRenderer.sprite = peglinBaseSprite;
                    animator.runtimeAnimatorController = peglinAnimationController;
                    break;
            }
        }
    }
}
