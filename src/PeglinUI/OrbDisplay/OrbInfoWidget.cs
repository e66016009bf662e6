/*
 * Fills an orb tooltip panel with an attack's name, per-peg damage, crit damage and description,
 * and places that panel beside a target. Initialize stores the attack and draws it. While the
 * widget is enabled, battle events re-run UpdateDamage so the numbers stay current: bomb
 * detonations, self-damage, added status effects and persistent orbs being reused.
 * InitializeLocked shows placeholders instead. MoveToPosition places the panel in world space and
 * flips its offset when it leaves the main camera view. MoveToPositionScreenSpace places it next
 * to an icon RectTransform and keeps it inside the parent canvas.
 */
using UnityEngine;
using TMPro;
using Battle.Attacks;
using Battle;
using Battle.StatusEffects;
using I2.Loc;
using MoreMountains.Tools;
using System.Globalization;

namespace PeglinUI.OrbDisplay
{
    public class OrbInfoWidget : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _damageText;
        [SerializeField] private TextMeshProUGUI _critText;
        [SerializeField] private TextMeshProUGUI _descriptionText;
        [SerializeField] private Color _defaultColor;
        [SerializeField] private Color _betterColor;
        [SerializeField] private Color _worseColor;

        /// <summary>
        /// Attack last passed to Initialize. It is null until then, which makes UpdateDamage return
        /// without drawing anything. InitializeLocked leaves it unchanged.
        /// </summary>
        private Attack _attack;

        /// <summary>
        /// Each subscription here is removed in OnDisable, so the static events stop calling this
        /// widget while it is disabled.
        /// </summary>
        private void OnEnable()
        {
            BattleController.OnBombDetonated += UpdateDamage;
            BattleController.OnPlayerSelfDamageHealthLost += HandleSelfDamageHealthLost;
            PlayerStatusEffectController.OnStatusEffectsAdded += HandleUpdatedStatusEffects;
            DeckManager.OnPersistentOrbUsedAgain += UpdateDamage;
        }

        private void OnDisable()
        {
            BattleController.OnBombDetonated -= UpdateDamage;
            BattleController.OnPlayerSelfDamageHealthLost -= HandleSelfDamageHealthLost;
            PlayerStatusEffectController.OnStatusEffectsAdded -= HandleUpdatedStatusEffects;
            DeckManager.OnPersistentOrbUsedAgain -= UpdateDamage;
        }


        /// <summary>
        /// _attack must be assigned before UpdateDamage runs, because UpdateDamage returns early
        /// while it is null.
        /// </summary>
        public void Initialize(Attack attack)
        {
            _attack = attack;

            _nameText.text = attack.GetNameWithLevel();

            UpdateDamage();

            _descriptionText.text = attack.Description;

            // set the description's tooltips
            TooltipKeywordDescriptions keywordDescs = GetComponentInChildren<TooltipKeywordDescriptions>();
            // Keyword tooltips are built from EnglishDescription rather than the displayed
            // Description. The step is skipped when there is no TooltipKeywordDescriptions child
            // or the English text is null or empty.
            if (keywordDescs != null && !string.IsNullOrEmpty(attack.EnglishDescription))
            {
                keywordDescs.UpdateString(attack.EnglishDescription);
            }

        }

        /// <summary>
        /// The orb's LockedName term is tried first. The generic locked description key is used
        /// when that term translates to null or empty.
        /// </summary>
        public void InitializeLocked(Attack attack)
        {
            _nameText.text = "???";
            _damageText.text = "?";
            _damageText.color = _defaultColor;
            _critText.text = "?";
            _critText.color = _defaultColor;
            string description = LocalizationManager.GetTranslation(attack.LockedName);
            if (string.IsNullOrEmpty(description))
            {
                description = LocalizationManager.GetTranslation(Attack.LOCKED_ORB_DESC_BASE_KEY);
            }
            _descriptionText.text = description;
            // Clears keyword tooltips left by an earlier Initialize. Unlike Initialize, there is
            // no null check here, so a TooltipKeywordDescriptions child must exist.
            GetComponentInChildren<TooltipKeywordDescriptions>().transform.MMDestroyAllChildren();
        }

        /// <summary>
        /// The damage amount is ignored; the event only triggers a refresh.
        /// </summary>
        private void HandleSelfDamageHealthLost(float damage)
        {
            UpdateDamage();
        }

        /// <summary>
        /// The effect list is ignored; any change simply triggers a refresh.
        /// </summary>
        private void HandleUpdatedStatusEffects(StatusEffect[] effects)
        {
            UpdateDamage();
        }

        /// <summary>
        /// Argument 0 gives the normal per-peg value and 1 gives the crit value, matching the base
        /// fields each is compared with. Example: base 3 and modified 5 shows "5" in _betterColor;
        /// modified 2 uses _worseColor; modified 3 uses _defaultColor.
        /// </summary>
        public void UpdateDamage()
        {
            if (_attack == null)
            {
                return;
            }
            float baseDamagePerPeg = _attack.DamagePerPeg;
            float newDamagePerPeg = _attack.GetModifiedDamagePerPeg(0);

            float baseCritDamagePerPeg = _attack.CritDamagePerPeg;
            float newCritDamagePerPeg = _attack.GetModifiedDamagePerPeg(1);

            // Invariant culture always prints a decimal point, so 2.5 shows as "2.5". The crit
            // text below uses the current culture instead.
            _damageText.text = newDamagePerPeg.ToString(CultureInfo.InvariantCulture);

            if (newDamagePerPeg > baseDamagePerPeg)
            {
                _damageText.color = _betterColor;
            }
            else if (newDamagePerPeg < baseDamagePerPeg)
            {
                _damageText.color = _worseColor;
            }
            else
            {
                _damageText.color = _defaultColor;
            }
            _critText.text = newCritDamagePerPeg.ToString();

            if (newCritDamagePerPeg > baseCritDamagePerPeg)
            {
                _critText.color = _betterColor;
            }
            else if (newCritDamagePerPeg < baseCritDamagePerPeg)
            {
                _critText.color = _worseColor;
            }
            else
            {
                _critText.color = _defaultColor;
            }
        }

        /// <summary>
        /// Example: offset (1,1), rect 4x2, pivot (0.5,0.5). normOffs is about (0.707,0.707), so
        /// pivotOffs is about (1.41,0.71), and the panel lands at targetPos + (2.41,1.71).
        /// </summary>
        public void MoveToPosition(Vector3 targetPos, Vector2 offset)
        {
            // offset relative to the rect's sizeDelta so that anchoring works for balls on
            // either side of the screen.
            // doing this calculation to ensure it's all in world space
            var rect = GetComponent<RectTransform>().rect;
            var pivot = GetComponent<RectTransform>().pivot;

            var normOffs = offset.normalized;

            var pivotOffs = new Vector3(normOffs.x * rect.width * pivot.x,
                                        normOffs.y * rect.height * pivot.y);

            transform.position = targetPos + (Vector3)offset + pivotOffs;

            // orthographicSize is half the view height, and multiplying it by aspect gives half
            // the width. Example: size 5 and aspect 16/9 gives a half-width of about 8.89.
            var cam = Camera.main;
            if (cam != null)
            {
                var camPos = (Vector2)cam.transform.position;
                float worldCamSize = cam.orthographicSize;
                float worldCamX = worldCamSize * cam.aspect;
                Vector2 worldTL = camPos + new Vector2(-worldCamX, worldCamSize);
                Vector2 worldBR = camPos + new Vector2(worldCamX, -worldCamSize);

                bool reset = false;

                var worldPos = transform.position;

                // The right edge is x + width*(1-pivot.x) and the left edge is x - width*pivot.x.
                // If either leaves the view, the horizontal offset is mirrored to the other side
                // of the target.
                if (worldPos.x + rect.width * (1 - pivot.x) > worldBR.x ||
                    worldPos.x - rect.width * pivot.x < worldTL.x)
                {
                    reset = true;
                    offset.x *= -1f;
                }
                // Same test on the vertical edges. A vertical overflow mirrors only the y offset,
                // so both axes can flip independently.
                if (worldPos.y + rect.height * pivot.y > worldTL.y ||
                    worldPos.y - rect.height * (1 - pivot.y) < worldBR.y)
                {
                    reset = true;
                    offset.y *= -1f;
                }
                // The position is rebuilt once with the mirrored offset and is not tested against
                // the view again.
                if (reset)
                {

                    normOffs = offset.normalized;

                    pivotOffs = new Vector3(normOffs.x * rect.width * pivot.x,
                                                normOffs.y * rect.height * pivot.y);

                    transform.position = targetPos + (Vector3)offset + pivotOffs;
                }
            }

        }


        /// <summary>
        /// anchorPoint below 0.5 on an axis puts the panel left of or below the icon, and above 0.5
        /// puts it right of or above the icon. Exactly 0.5 adds no shift on that axis. Overflow
        /// then flips the side, and a final clamp limits the result to the computed bounds.
        /// </summary>
        public void MoveToPositionScreenSpace(RectTransform iconRect, Vector2 anchorPoint)
        {
            // this only really works for fixed size screen space canvases, perhaps

            var scrRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;
            var rect = GetComponent<RectTransform>();
            var rectr = rect.rect;

            var iconPos = iconRect.transform.position;
            var iconRect2 = iconRect.rect;

            // get position of the icon
            rect.position = iconPos;

            // Anchored position with the panel sitting on the icon. Later flips are added to this
            // base, not to the already shifted position.
            var pos = rect.anchoredPosition;

            // make corrections so that it ends up in the right place relative to the icon
            Vector2 posDelta = Vector2.zero;

            // Example: icon width 100 with pivot 0.5, panel width 300 with pivot 0.5,
            // anchorPoint.x 0. posDelta.x is -(50+150) = -200, so the panel's right edge meets the
            // icon's left edge.
            var iconPivot = iconRect.pivot;
            if (anchorPoint.x < 0.5f)
            {
                posDelta.x = -(iconRect2.width * iconPivot.x + rectr.width * rect.pivot.x);
            }
            else if (anchorPoint.x > 0.5f)
            {
                posDelta.x = (iconRect2.width * iconPivot.x + rectr.width * rect.pivot.x);
            }
            if (anchorPoint.y < 0.5f)
            {
                posDelta.y = -(iconRect2.height * iconPivot.y);
            }
            else if (anchorPoint.y > 0.5f)
            {
                posDelta.y = (iconRect2.height * iconPivot.y + rectr.height * rect.pivot.y);
            }

            rect.anchoredPosition += posDelta;

            // The vertical range runs from -scrRect.height plus the pivot margin up to 0.
            float minX = scrRect.min.x + rectr.width * rect.pivot.x;
            float maxX = scrRect.max.x - rect.sizeDelta.x * 2 * (1f - rect.pivot.x);
            float minY = -scrRect.height + rectr.height * rect.pivot.y;
            float maxY = 0f;

            // now move to fit within the bounds of the screen
            var fitPos = rect.anchoredPosition;
            // On an axis that overflows, posDelta is replaced with the opposite-side shift. An
            // axis that fits keeps its first delta.
            if (fitPos.x < minX)
            {
                posDelta.x = iconRect2.width * iconPivot.x + rectr.width * rect.pivot.x;
            }
            else if (fitPos.x > maxX)
            {
                posDelta.x = -(iconRect2.width * iconPivot.x + rectr.width * rect.pivot.x);
            }
            if (fitPos.y < minY)
            {
                posDelta.y = iconRect2.height * iconPivot.y + rectr.height * rect.pivot.y;
            }
            else if (fitPos.y > maxY)
            {
                posDelta.y = -iconRect2.height * iconPivot.y;
            }

            rect.anchoredPosition = pos + posDelta;

            pos = rect.anchoredPosition;

            // finally, clamp any remaining overlap to fit within the canvas
            rect.anchoredPosition = new Vector2(
                Mathf.Clamp(pos.x, minX, maxX),
                Mathf.Clamp(pos.y, minY, maxY));
        }

    }
}
