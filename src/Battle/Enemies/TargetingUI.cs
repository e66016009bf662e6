/*
 * Clickable targeting area under an enemy. It finds and caches the nearest Enemy above it in the
 * hierarchy, fits its box collider to the RectTransform on enable, toggles its child targeting
 * boxes, and forwards left clicks and hover events to Enemy's static events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Battle.Enemies
{
    public class TargetingUI : MonoBehaviour, IPointerDownHandler
    {
        public bool ignoreAutoCorrectTargetingBox;

        private Enemy _enemy;
        public Enemy Enemy
        {
            get
            {
                if (_enemy != null) { return _enemy; }
                
                _enemy = FindEnemyInParent(transform);
                return _enemy;
            }
        }

        void OnEnable()
        {
            if (ignoreAutoCorrectTargetingBox)
                return;

            BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (boxCollider2D != null)
            {
                // Example: a 100 by 80 rect gives a 60 by 60 collider shifted 0.3 units down.
                boxCollider2D.size = new Vector2(rectTransform.rect.size.x * .6f, rectTransform.rect.size.y * .75f);
                boxCollider2D.offset = new Vector2(0f, -.3f);
            }
        }

        /// <summary>
        /// Returns the first Enemy found from t upward. An error is logged, and null returned, only
        /// when t is the root and no Enemy was found.
        /// </summary>
        Enemy FindEnemyInParent(Transform t)
        {
            var retval = t.gameObject.GetComponentInParent<Enemy>();
            if (retval == null && t.parent == null)
            {
                Debug.LogError("FindEnemyInParent(): No Enemy script found");
            }

            if (retval != null || t.parent == null) { return retval; }

            return FindEnemyInParent(t.parent);
        }

        public void SetTargeting(bool status)
        {
            // Iterating a Transform yields only its direct children, so nested objects keep their
            // own active state.
            foreach(Transform targetingBox in transform)
            {
                targetingBox.gameObject.SetActive(status);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            Enemy.OnEnemyClicked.Invoke(Enemy);
        }

        public void OnMouseEnter()
        {
            Enemy.OnMouseHoverEnterEnemy?.Invoke();
        }

        public void OnMouseExit()
        {
            Enemy.OnMouseHoverExitEnemy?.Invoke();
        }
    }
}
