using System;
using Relics;
using UnityEngine;

/// <summary>
/// A relic effect whose icon uses its own animated prefab instead of the plain relic icon.
/// </summary>
[Serializable]
public class AnimatedRelicLinkage
{
    public RelicEffect relicEffect;
    public GameObject iconPrefab;
}
