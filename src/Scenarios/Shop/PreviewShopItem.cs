/*
 * Shows an enlarged preview of whichever shop item is hovered. It listens to
 * ShopItem.OnShopItemHover, copies the item's sprite and colour into a child SpriteRenderer,
 * places the sprite child and tweens its own scale up from a flat zero. Each enable resets it to
 * zero scale, so nothing shows until the first hover.
 */
using DG.Tweening;
using UnityEngine;

namespace Scenarios.Shop
{
    public class PreviewShopItem : MonoBehaviour
    {
        private SpriteRenderer _spriteRenderer;
        private Tween _scaleTween;
        private float _startY;
        public Transform spriteChild;

        void OnEnable()
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
            transform.localScale = SCALE_ZERO_STATE;
            _startY = spriteChild.position.y;
            ShopItem.OnShopItemHover += SetSpriteAndScaleUp;
        }

        void OnDisable()
        {
            ShopItem.OnShopItemHover -= SetSpriteAndScaleUp;
        }

        void SetSpriteAndScaleUp(IPurchasableItem _item)
        {
            // Killing the previous tween first keeps a half-finished grow from competing with the
            // new one when the cursor moves quickly between items.
            _scaleTween?.Kill();
            _spriteRenderer.sprite = _item.GetPurchasableImage();
            _spriteRenderer.color = _item.GetSpriteColor();
            Vector3 scale = _item.GetSpriteLocalScale();
            // Orb scales arrive already multiplied by 1.5, so they are halved here. An orb sprite
            // with local scale 1 gives 1.5, sits at y 0.5 and previews at 0.75. A 0.8 sprite gives
            // 1.2, sits at y 1 and previews at 0.6.
            if (_item is PurchasableOrb)
            {
                if (scale.y >= 1.25f)
                {
                    spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, .5f);
                }
                else
                {
                    spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, 1);
                }
                scale = scale * 0.5f;
            }
            else
            {
                spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, .5f);
            }
            _scaleTween = transform.DOScale(scale, .2f).SetEase(Ease.OutQuint).From(SCALE_ZERO_STATE);
        }

        void OnDrawGizmos()
        {
            if (_spriteRenderer != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(_spriteRenderer.bounds.center, _spriteRenderer.bounds.size);
            }
        }
        /// <summary>
        /// Z stays at 1, so the tween's start point flattens only X and Y.
        /// </summary>
        private static Vector3 SCALE_ZERO_STATE = new Vector3(0f, 0f, 1f);
    }
}
