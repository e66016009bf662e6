/*
 * Reward that adds an orb prefab to the deck. Its sprite, colour and tooltip come from the orb's
 * PachinkoBall and Attack components, both looked up once in the constructor.
 */
using Battle.Attacks;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class OrbReward : Reward
    {
        private GameObject _orb;
        public GameObject Orb
        {
            get { return _orb; }
            set { _orb = value; }
        }

        PachinkoBall _pb;
        DeckManager _deckManager;
        private Attack _attack;

        public OrbReward(GameObject orb, DeckManager deckManager)
        {
            _orb = orb;
            _deckManager = deckManager;
            _pb = _orb.GetComponent<PachinkoBall>();
            var att = _pb.GetComponent<Attack>();
            // Battle parameters are refreshed once here; the cached Attack is what DrawTooltip
            // later shows.
            att.UpdateBattleParameters();
            _attack = att;
            if (_pb == null)
            {
                Debug.LogError("Received GameObject with no PachinkoBall script!");
            }
        }

        public override Sprite GetSprite()
        {
            return _pb.sprite;
        }

        public override void Grant()
        {
            _deckManager.AddOrbToDeck(_orb);
        }

        public override Color GetSpriteColor()
        {
            return _pb.color;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            // Scale is read from the first child SpriteRenderer's transform, not from the orb
            // root.
            return _orb.GetComponentInChildren<SpriteRenderer>().transform.localScale;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            // The canvas argument is unused; the tooltip is anchored at (0, 1) of the given
            // position.
            TooltipManager.Instance.ShowTooltipOrb(_attack, position, new Vector3(0, 1), false);
        }

        public override void DisableTooltip() { TooltipManager.Instance.HideTooltip(); }
    }
}
