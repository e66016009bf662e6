/*
 * Projectile attack whose stats, extra components, shot prefab and description come from
 * AssemballType flags held on an AssemballParent on the same object. Initialize applies those
 * flags after the base setup, swaps the shot sprite and rebuilds the localization keys. SoftInit
 * only reapplies damage values from the stored _components, so Initialize or SetComponents has to
 * run first for it to see any flags. Description rebuilds its key list on every read, so the text
 * follows the current AssemballParent.
 */
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using Cruciball;
using I2.Loc;
using Relics;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Attacks
{
    public class AssemballAttack : ProjectileAttack
    {
        public GameObject aoeShotPrefab;

        private AssemballType _components;

        public override void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerHealthController healthController, PlayerStatusEffectController playerStatusEffectController)
        {
            base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, healthController, playerStatusEffectController);
            AssemballParent assemballData = GetComponent<AssemballParent>();
            ApplyComponent(assemballData.assemballComponents);
            // Replaces the shot's sprite with the one from AssemballParent, after ApplyComponent
            // has possibly swapped the shot prefab for the WHITE flag.
            _shot.GetComponent<SpriteRenderer>().sprite = assemballData.sprite;
            CalcLoc();
        }

        public override void SoftInit(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager, bool forUI = true)
        {
            base.SoftInit(deckManager, relicManager, cruciballManager, forUI);
            // With ALL set, the fully formed damage bonuses win. Otherwise only RED and YELLOW
            // change damage, and any values without those flags stay as the base SoftInit left
            // them.
            if(_components.HasFlag(AssemballType.ALL))
            {
                DamagePerPeg = AssemballComponent.ASSEMBALL_NORMAL_DMG + AssemballComponent.FULLY_FORMED_DMG;
                CritDamagePerPeg = AssemballComponent.ASSEMBALL_CRIT_DMG + AssemballComponent.FULLY_FORMED_CRIT;
            } else
            {
                if (_components.HasFlag(AssemballType.RED))
                {
                    DamagePerPeg = AssemballComponent.ASSEMBALL_NORMAL_DMG;
                }
                if (_components.HasFlag(AssemballType.YELLOW))
                {
                    CritDamagePerPeg = AssemballComponent.ASSEMBALL_CRIT_DMG;
                }
            }
            // Keeps the orb level hidden in the UI; the Assemball uses GetAssemballDisplayLevel
            // instead.
            _hideOrbLevel = true;
        }

        public int GetAssemballDisplayLevel()
        {
            // Maps the count of colour flags to a level: 5 gives 3, 3 or 4 gives 2, and 0 to 2
            // gives 1.
            int numComponents = GetNumberOfComponents();
            if(numComponents == 5)
            {
                return 3;
            } else if(numComponents >= 3)
            {
                return 2;
            } else
            {
                return 1;
            }
        }

        private int GetNumberOfComponents()
        {
            // Each of RED, PINK, YELLOW, GREEN and WHITE adds one, so the result ranges from 0 to
            // 5.
            int val = 0;
            if(_components.HasFlag(AssemballType.RED))
            {
                val++;
            }
            if (_components.HasFlag(AssemballType.PINK))
            {
                val++;
            }
            if (_components.HasFlag(AssemballType.YELLOW))
            {
                val++;
            }
            if (_components.HasFlag(AssemballType.GREEN))
            {
                val++;
            }
            if (_components.HasFlag(AssemballType.WHITE))
            {
                val++;
            }
            return val;
        }

        protected override void CalcLoc()
        {
            // Reads the flags from AssemballParent rather than _components. The fully formed line
            // is always listed first, followed by one line each for GREEN, PINK and WHITE in that
            // order.
            ClearBattleParameters();

            locName = Name;

            List<string> descs = new();
            AssemballParent assemballData = GetComponent<AssemballParent>();
            descs.Add("assemball_fully_formed");
            if(assemballData.assemballComponents.HasFlag(AssemballType.GREEN))
            {
                descs.Add("buff_orb_desc3");
            }
            if (assemballData.assemballComponents.HasFlag(AssemballType.PINK))
            {
                descs.Add("spreads_bouncy_slime");
            }
            if (assemballData.assemballComponents.HasFlag(AssemballType.WHITE))
            {
                descs.Add("attacks_all_enemies");
            }

            locDescStrings = descs.ToArray();
        }

        #region assemball-specific code
        /// <summary>
        /// For orb management rendering, do nice things since we cant set it ahead of time of whats on ball
        /// </summary>
        public override string Description
        {
            get
            {
                // CalcLoc is rerun on every read, so the text always matches the current flags.
                CalcLoc();
                string descriptionToReturn = "";
                foreach (var description in locDescStrings)
                {
                    if (description != null)
                    {
                        // Each key is looked up under the Orbs/ prefix and turned into one
                        // bulleted, indented line; null keys are skipped.
                        descriptionToReturn += "<sprite name=\"BULLET\"><indent=8%>" + LocalizationManager.GetTranslation("Orbs/" + description, true, 0, true, true, gameObject) + "</indent>\n";
                    }
                }
                return descriptionToReturn;
            }
        }

        public void SetComponents(AssemballType components)
        {
            // Only stores the flags; damage, components and the shot prefab are not changed until
            // SoftInit or Initialize runs.
            _components = components;
        }

        private void ApplyComponent(AssemballType componentType)
        {
            _components = componentType;
            if (componentType.HasFlag(AssemballType.RED))
            {
                DamagePerPeg = AssemballComponent.ASSEMBALL_NORMAL_DMG;
            }
            if (componentType.HasFlag(AssemballType.YELLOW))
            {
                CritDamagePerPeg = AssemballComponent.ASSEMBALL_CRIT_DMG;
            }
            if (componentType.HasFlag(AssemballType.GREEN))
            {
                PachinkoBuff buff = gameObject.AddComponent<PachinkoBuff>();
                buff.buffAmount = AssemballComponent.BUFF_AMOUNT;
            }
            // PINK adds a peg slimer only when none is present, so calling this again does not
            // stack slimers.
            if (componentType.HasFlag(AssemballType.PINK) && gameObject.GetComponent<Pachinko.PachinkoPegSlimer>() == null)
            {
                Pachinko.PachinkoPegSlimer slimer = gameObject.AddComponent<Pachinko.PachinkoPegSlimer>();
                slimer.slimeType = Peg.SlimeType.BouncySlime;
                slimer.slimeEveryXPegs = AssemballComponent.SLIME_X_PEGS_HIT;
            }
            if(componentType.HasFlag(AssemballType.WHITE))
            {
                // WHITE uses the AoE shot for both the normal and the crit shot.
                SetShotPrefab(aoeShotPrefab, aoeShotPrefab);
            } 
            // Checked last so the fully formed damage replaces whatever RED or YELLOW set above.
            if(componentType.HasFlag(AssemballType.ALL))
            {
                DamagePerPeg = AssemballComponent.ASSEMBALL_NORMAL_DMG + AssemballComponent.FULLY_FORMED_DMG;
                CritDamagePerPeg = AssemballComponent.ASSEMBALL_CRIT_DMG + AssemballComponent.FULLY_FORMED_CRIT;
            }
        }

        private void OnValidate()
        {
            // Editor hook that pushes the shared AssemballComponent constants into the text
            // parameters used by the descriptions.
            LocalizationParamsManager paramsMan = GetComponent<LocalizationParamsManager>();
            paramsMan.SetParameterValue("SLIME_X_PEGS_HIT", AssemballComponent.SLIME_X_PEGS_HIT.ToString(), true);
            paramsMan.SetParameterValue("BUFF_AMOUNT", AssemballComponent.BUFF_AMOUNT.ToString(), true);
            paramsMan.SetParameterValue("FULLY_FORMED_DMG", AssemballComponent.FULLY_FORMED_DMG.ToString(), true);
            paramsMan.SetParameterValue("FULLY_FORMED_CRIT", AssemballComponent.FULLY_FORMED_CRIT.ToString(), true);
        }
        #endregion
    }
}
