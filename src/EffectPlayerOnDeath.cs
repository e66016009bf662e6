/*
 * Only stores status effects; it applies none itself.
 */
using UnityEngine;
using Battle.StatusEffects;

public class EffectPlayerOnDeath : MonoBehaviour
{
  public StatusEffect[] effects;
}
