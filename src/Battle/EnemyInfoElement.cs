/*
 * Shows one enemy's info sprite and tint in a UI image. A static click delegate lets other code
 * subscribe to enemy picks from these icons.
 */
using Battle.Enemies;
using UnityEngine;
using UnityEngine.UI;

namespace Battle {
public class EnemyInfoElement : MonoBehaviour {
    
    public delegate void EnemyInfoElementClicked(Enemy enemy);
    public static EnemyInfoElementClicked OnEnemyInfoElementClicked;
    
    [SerializeField]
    private Image _enemyImage;

    private Enemy _enemy;

    public void SetEnemy(Enemy enemy) {
        _enemy = enemy;
        _enemyImage.sprite = _enemy.DefaultInfoSprite;
        _enemyImage.color = _enemy.DefaultInfoSpriteColor;

        // Mirrors the element horizontally so the icon faces the same way as the flipped enemy
        // sprite.
        if (_enemy.GetComponent<SpriteRenderer>().flipX) {
            GetComponentInChildren<RectTransform>().localScale = new Vector3(-1, 1, 1);
        }
    }
}
}
