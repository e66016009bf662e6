/*
 * Shows a slime overlay on a long peg and maps each slime type to a tint and a 2D physics material
 * from a PegSlimeData asset. ApplySlime activates the overlay and tints it, while
 * StartSlimeDestruction only hides it. Types without their own material fall back to the parent
 * collider's material captured in Awake.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class LongPegSlimeBehaviour : MonoBehaviour
    {
        public PegSlimeData pegSlimeData;

        public float scaleMod = 1.02f;

        private PhysicsMaterial2D _defaultMaterial;
        private MeshRenderer _meshRenderer;

        private void Awake()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            // Read once at Awake, so later changes to the collider's material do not alter what
            // counts as the default; GetComponentInParent also checks this object.
            _defaultMaterial = GetComponentInParent<Collider2D>().sharedMaterial;
        }

        public void ApplySlime(Peg.SlimeType slimeType)
        {
            if (!gameObject.activeInHierarchy)
            {
                // Activating the object first runs Awake if it never ran, so _meshRenderer is
                // assigned before the tint below.
                gameObject.SetActive(true);
            }

            // Reading .material gives this renderer its own material copy, so the tint affects
            // only this overlay.
            _meshRenderer.material.color = GetColorForSlimeType(slimeType);
        }

        public void StartSlimeDestruction()
        {
            gameObject.SetActive(false);
        }

        public Color GetColorForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return pegSlimeData.enemyColor;
                case Peg.SlimeType.Yolk:
                    return pegSlimeData.yolkColor;
                case Peg.SlimeType.LightningSlime:
                    return pegSlimeData.lightningColor;
                case Peg.SlimeType.BouncySlime:
                    return pegSlimeData.bounceColor;
                case Peg.SlimeType.PoisonSlime:
                    return pegSlimeData.poisonColor;
                case Peg.SlimeType.HealSlime:
                    return pegSlimeData.healColor;
                case Peg.SlimeType.DoubleDamageSlime:
                    return pegSlimeData.doubleDamageColor;
                case Peg.SlimeType.DamageReductionSlime:
                    return pegSlimeData.damageReductionColor;
            }

            // Any type not listed above gets white.
            return Color.white;
        }

        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return pegSlimeData.slowMaterial;
                case Peg.SlimeType.Yolk:
                    return pegSlimeData.yolkMaterial;
                case Peg.SlimeType.BouncySlime:
                    return pegSlimeData.bouncyMaterial;
                case Peg.SlimeType.LightningSlime:
                case Peg.SlimeType.DoubleDamageSlime:
                case Peg.SlimeType.PoisonSlime:
                case Peg.SlimeType.DamageReductionSlime:
                case Peg.SlimeType.HealSlime:
                    // default PhysMaterial2D
                    return _defaultMaterial;
            }

            // Reached for types not listed, such as None; callers receive null.
            Debug.LogWarning("Material requested for unknown slime type: " + slimeType.ToString());
            return null;
        }
    }
}
