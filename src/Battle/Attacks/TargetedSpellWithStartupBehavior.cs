/*
 * Spawns a startup animation object each time the spell is enabled and waits for that object to
 * reach its high point. It then places the spell and turns on the spell's own Animator. The
 * startup prefab must contain a TargetedSpellStartup in its hierarchy, whose maxPointReached event
 * triggers SpawnAnimation.
 */
using UnityEngine;

namespace Battle.Attacks
{
    public class TargetedSpellWithStartupBehavior : SpellBehavior
    {
        [UnityEngine.Serialization.FormerlySerializedAs("ballanxLobPrefab")]
        public GameObject startupAnimationPrefab;
        public bool zeroVertical;
        private Animator _animator;
        protected void OnEnable()
        {
            this._animator = GetComponent<Animator>();
            var startupGameObject = Instantiate(this.startupAnimationPrefab);
            TargetedSpellStartup startupBehaviour = startupGameObject.GetComponentInChildren<TargetedSpellStartup>();
            // A listener is added on every enable to a newly spawned startup object, so each
            // enable gets its own lead-in.
            startupBehaviour.maxPointReached.AddListener(this.SpawnAnimation);
        }

        void SpawnAnimation()
        {
            float heightOffset;
            if(this.zeroVertical)
            {
                heightOffset = 0;
            }
            else
            {
                // Without zeroVertical the current height is kept, so only zeroVertical moves the
                // spell, down to y = 0.
                heightOffset = this.transform.position.y;
            }
            this.transform.position = new Vector3(this.transform.position.x, heightOffset, this.transform.position.z);
            // Enabling the Animator here starts the spell's animation only after the startup
            // reaches its high point.
            this._animator.enabled = true;
        }
    }
}
