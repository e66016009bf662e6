/*
 * Puts this object at a start point, waits, tweens it to an end point with OutSine easing, then
 * waits again. Afterwards it can convert a peg to regular and reset it, then destroys itself,
 * ending the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DullEffectAnimator : MonoBehaviour
{
  public void DoEffect(Vector2 startPosition, Vector2 endPosition, float preDelay, float effectLength, float postDelay, Peg pegToConvertToRegularWhenFinished = null)
  {
    StartCoroutine(Animate(startPosition,endPosition, preDelay, effectLength, postDelay, pegToConvertToRegularWhenFinished));
  }

  IEnumerator Animate(Vector2 startPosition, Vector2 endPosition, float preDelay, float effectLength, float postDelay, Peg pegToConvertToRegularWhenFinished = null)
  {
    transform.position = startPosition;

    yield return new WaitForSeconds(preDelay);

    transform.DOMove(endPosition, effectLength).SetEase(Ease.OutSine);

    // Total lifetime is preDelay + effectLength + postDelay.
    yield return new WaitForSeconds(effectLength);

    yield return new WaitForSeconds(postDelay);

    if(pegToConvertToRegularWhenFinished != null)
    {
      pegToConvertToRegularWhenFinished.ConvertPegToType(Peg.PegType.REGULAR);
      pegToConvertToRegularWhenFinished.Reset(false);
    }

    Destroy(gameObject);
  }
}
