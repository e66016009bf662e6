/*
 * Stationary enemy that starts disguised as a chest. Awake hides its health and status-effect
 * canvases, and Start moves it to startPosition. Hovering shows a highlight unless it is opened or
 * skipped. A click or a call to OpenMimic reveals it once: it plays a special sound, triggers the
 * "change" animation, hides the chest UI, shows the canvases and raises the static OnMimicOpened.
 */
namespace Battle.Enemies
{
    using UnityEngine;

    public class MimicEnemy : StationaryEnemy
    {
        /// <summary>
        /// Starts as an empty delegate, so the field is not null unless something assigns null.
        /// </summary>
        public static MimicOpened OnMimicOpened = () => { };

        public delegate void MimicOpened();

        [Space(20)]
        public Vector3 startPosition;
        public GameObject chestHighlight;
        public GameObject chestUI;
        public Canvas enemyCanvas;
        public Canvas statusEffectPanelCanvas;

        [HideInInspector]
        public bool skipped;

        private bool _opened;
        
        protected override void Awake()
        {
            // Both canvases are hidden before the base setup runs, so the disguise shows from the
            // first frame.
            enemyCanvas.enabled = false;
            statusEffectPanelCanvas.enabled = false;
            base.Awake();
        }

        private void Start()
        {
                transform.localPosition = startPosition;
        }

        private void OnMouseEnter()
        {
            if (!_opened && !skipped)
            {
                chestHighlight.SetActive(true);
            }
        }

        private void OnMouseExit()
        {
            // The highlight is always hidden on exit, whatever the opened or skipped state.
            chestHighlight.SetActive(false);
        }

        public void OnMouseDown()
        {
            if(!_opened)
            {
                OpenMimic();
            }
        }

        public void OpenMimic()
        {
            // Makes opening a one-time action and blocks it entirely for a skipped mimic.
            if (_opened || skipped)
                return;

            _opened = true;
            _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
            _anim.SetTrigger("change");
            chestUI.SetActive(false);
            enemyCanvas.enabled = true;
            statusEffectPanelCanvas.enabled = true;
            OnMimicOpened?.Invoke();
        }
    }
}
