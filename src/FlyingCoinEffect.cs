using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Relics;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

/// <summary>
/// This class handles making a coin fly to the gold UI.
/// Ideally this class should handle its own sprite and particle creation but there is a LOT of different sprites and particles in this game and
/// for now I thought that leveraging the sprites + particles from the coins might be prudent since there is so many different colors.
/// </summary>
public class FlyingCoinEffect : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public ParticleSystem particles;
    public AudioSource audioSource;
    [SerializeField] private RelicManager _relicManager;
    
    const float EXPLODE_OUT_TO_DISTANCE = 1f; // max distance from parent object when the coin starts by exploding out
    const float EXPLODE_OUT_TO_DISTANCE_RANDOM = 0.1f; // coin explodes out to random distance
    const float EXPLODE_OUT_TIME = 0.3f;

    const float SETTLE_DISTANCE = 0.1f;
    const float SETTLE_HANG_TIME = 0.5f;

    const float FLY_TIME = 1.2f;

    const float START_PARTICLES_EARLY = 0.25f;
    const float PARTICLES_WAIT_TIME = 0.5f;

    const float SFX_WAIT_TIME = 1f;
    
    /// <summary>
    /// Flies this coin from startPosition to the peg, then pays gold or puts the coin on the peg;
    /// the object destroys itself at the end.
    /// </summary>
    public void DoEffect(Vector3 startPosition, Peg pegToAddCoinToWhenFinished)
    {
        StartCoroutine(Animate(startPosition, pegToAddCoinToWhenFinished));
    }

    
    IEnumerator Animate(Vector3 startPosition, Peg pegToAddCoinToWhenFinished)
    {
        transform.position = startPosition;
        
        // Picks a direction on the upper arc between up-left and up-right, at a distance of 0.9 to
        // 1.1.
        Vector3 explodeOutToPosition = startPosition + Vector3.Slerp(new Vector3(-1, 0.5f), new Vector3(1, 0.5f), Random.value).normalized * (1 + Random.Range(-EXPLODE_OUT_TO_DISTANCE_RANDOM, EXPLODE_OUT_TO_DISTANCE_RANDOM));
        var explodeOutTween = transform.DOMove(explodeOutToPosition, EXPLODE_OUT_TIME).SetEase(Ease.OutQuad);
        
        yield return explodeOutTween.WaitForCompletion();

        // Drifts up to 0.1 right and up, never left or down, since both offsets use Random.value
        // from 0 to 1.
        Vector3 settledPosition = explodeOutToPosition + new Vector3(Random.value, Random.value) * SETTLE_DISTANCE;
        var settleTween = transform.DOMove(settledPosition, 0.5f).SetEase(Ease.Linear);
        
        yield return settleTween.WaitForCompletion();

        // A long peg's centre differs from its transform position, so its own centre is used as
        // the target.
        var peginfo = pegToAddCoinToWhenFinished as LongPeg;
        Vector3 pegCenter = pegToAddCoinToWhenFinished.transform.position;
        if(peginfo != null)
        {
            pegCenter = peginfo.GetCenterOfPeg();
        }

        // Flight lasts 0.9 to 1.5 seconds.
        float flyTime = FLY_TIME + Random.Range(-0.3f, EXPLODE_OUT_TIME);
        transform.DOMove(pegCenter, flyTime).SetEase(Ease.InOutCubic);

        // The wait is not tied to the move tween, so particles start 0.25 seconds before the
        // expected arrival.
        yield return new WaitForSeconds(flyTime - START_PARTICLES_EARLY);


        particles.Play();



        yield return new WaitForSeconds(START_PARTICLES_EARLY);

        audioSource.pitch = 1 + Random.Range(-0.4f, 0.4f);
        audioSource.Play();
        // If the peg cannot take the coin, the coin goes to gold; a long peg that has been hit
        // also counts as unable to take it.
        if (pegToAddCoinToWhenFinished.IsDisabled() || !pegToAddCoinToWhenFinished.CanAddCoin() || (peginfo != null && peginfo.hit))
        {
            // Outside battle or during navigation, a successful INCREASED_NAV_GOLD use gives 4
            // gold instead of 1.
            var coinAmount = (!BattleController.BattleActive || BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION) && _relicManager.AttemptUseRelic(RelicEffect.INCREASED_NAV_GOLD) ? 4 : 1;
            // With CONVERT_COIN_TO_DAMAGE active, no gold is added here.
            if (!_relicManager.RelicEffectActive(RelicEffect.CONVERT_COIN_TO_DAMAGE))
                Currency.CurrencyManager.Instance.AddGold(coinAmount);
        }
        else
        {
            pegToAddCoinToWhenFinished.AddCoin();
        }
        // Only the sprite is hidden so the particles and sound can finish before the object is
        // destroyed.
        spriteRenderer.enabled = false;

        yield return new WaitForSeconds(PARTICLES_WAIT_TIME + SFX_WAIT_TIME);

        Destroy(gameObject);
    }

}
