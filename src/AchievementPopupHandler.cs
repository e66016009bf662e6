/*
 * Shows a popup when an achievement or an enemy card is unlocked, filling the title, description
 * and image and then playing a slide animation built with DOTween. Both unlock events feed the two
 * SetupMessage overloads: if no animation is playing the message shows at once, otherwise it waits
 * in one of two queues. When the sequence is killed, WaitAndThenDequeue resets the position,
 * clears the playing flag, waits two seconds and shows the next queued item. Queued achievements
 * are always drained before queued enemy unlocks.
 */
using System.Collections;
using System.Collections.Generic;
using Achievements;
using Battle.Enemies;
using Battle.Enemies.Polish;
using DG.Tweening;
using Peglin.Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AchievementPopupHandler : MonoBehaviour
{
    public float endBufferTime;
    public bool DemoMode;
    public int DemoFrequency;
    public AchievementDatabase achievementDb;
    [Header("Parameters")]
    public float pauseTime = 4f;

    [Header("Scene refs")] 
    public TextMeshProUGUI achievementTitle;
    public TextMeshProUGUI achievementDesc;
    public Image image;

    private RectTransform _transform;
    private AudioSource _sfx;
    private int _counter;
    private Queue<Achievement> _queuedUnlocks = new Queue<Achievement>();
    private Queue<EnemyData> _queuedEnemyUnlocks = new Queue<EnemyData>();
    private bool _animationPlaying;
    private Vector2 _startPos;
    private Sequence _currentSequence;

    private void OnEnable()
    {
        // The demo countdown is in frames, not seconds: with DemoFrequency 300 the popup replays
        // every 300 frames.
        _counter = DemoFrequency;
        _transform = GetComponent<RectTransform>();
        _sfx = GetComponent<AudioSource>();

        AchievementManager.OnAchievementUnlocked += SetupMessage;
        CardDropAnimation.OnCardAchievementShouldPop += SetupMessage;

        // Unlocks queued while the object was disabled resume here, since the coroutine could not
        // be started then.
        if (!_animationPlaying && (_queuedUnlocks.Count > 0 || _queuedEnemyUnlocks.Count > 0))
        {
            StartCoroutine(WaitAndThenDequeue());
        }
    }

    public bool IsAnimating()
    {
        return _animationPlaying;
    }

    private void OnDisable()
    {
        // The events are static, so a disabled popup must unsubscribe or it would still receive
        // unlocks.
        AchievementManager.OnAchievementUnlocked -= SetupMessage;
        CardDropAnimation.OnCardAchievementShouldPop -= SetupMessage;
    }

    private void Update()
    {
        if (DemoMode)
        {
            _counter--;

            if (_counter <= 0)
            {
                _counter = DemoFrequency;
                // Demo replays only restart the motion; the current text and image are kept.
                PlayAnimation();
            }
        }
    }

    private void SetupMessage(Achievement achievement)
    {
        if (!_animationPlaying)
        {
            achievementTitle.text = achievement.Name;
            achievementDesc.text = achievement.Description;

            // If the database has no entry for this id, the image gets a null sprite.
            image.sprite = achievementDb.GetAchievement(achievement.Id)?.UnlockedImage;
            
            PlayAnimation();
        }
        else
        {
            //queue it
            _queuedUnlocks.Enqueue(achievement);
        }
    }

    private void SetupMessage(EnemyData enemyData)
    {
        if (!_animationPlaying)
        {
            achievementTitle.text = I2.Loc.LocalizationManager.GetTranslation(enemyData.Name);
            achievementDesc.text = I2.Loc.LocalizationManager.GetTranslation("Menu/Battle/card_unlocked");
            image.sprite = enemyData.encirclepediaSprite;
            PlayAnimation();
        }
        else
        {
            //queue it
            _queuedEnemyUnlocks.Enqueue(enemyData);
        }
    }

    private void PlayAnimation()
    {
        if (!_animationPlaying)
        {
            // The position is captured before moving so every exit path can snap back to it.
            _startPos = _transform.anchoredPosition;
            _animationPlaying = true;
            _sfx.Play();
            _sfx.pitch = 1 + Random.Range(-.1f, .1f);
            _currentSequence = DOTween.Sequence();
            // SetRelative makes every move an offset: up 1 instantly, up 59 over 0.5s, hold for
            // pauseTime, then down 60, so 1 + 59 - 60 = 0 and the popup ends where it began.
            _currentSequence
                .Append(_transform.DOLocalMoveY(1f, 0f))
                .Append(_transform.DOLocalMoveY(59f, .5f))
                .AppendInterval(pauseTime)
                .Append(_transform.DOLocalMoveY(-60f, .5f))
                .AppendInterval(endBufferTime)
                .SetRelative()
                .OnKill(() =>
                {
                    if (isActiveAndEnabled)
                    {
                        StartCoroutine(WaitAndThenDequeue());
                    }
                    else
                    {
                        // A coroutine cannot be started on an inactive object, so the state is
                        // reset directly and OnEnable resumes the queue later.
                        _transform.anchoredPosition = _startPos;
                        _animationPlaying = false;
                    }
                });
            _currentSequence.Play();
        }
    }

    private void AnimationEnd()
    {
        //reset it
        transform.position = _startPos;
        _animationPlaying = false;

        //dequeue the animation, if there are any
        if (_queuedUnlocks.Count > 0)
        {
            SetupMessage(_queuedUnlocks.Dequeue());
        }
    }

    private IEnumerator WaitAndThenDequeue()
    {
        //reset it
        _transform.anchoredPosition = _startPos;
        // The flag is cleared before the two-second wait, so an unlock arriving during that wait
        // plays at once instead of being queued.
        _animationPlaying = false;

        yield return new WaitForSeconds(2);
        //dequeue the animation, if there are any
        if (_queuedUnlocks.Count > 0)
        {
            SetupMessage(_queuedUnlocks.Dequeue());
        }
        else if (_queuedEnemyUnlocks.Count > 0)
        {
            SetupMessage(_queuedEnemyUnlocks.Dequeue());
        }
    }
}
