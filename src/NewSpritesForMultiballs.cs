/*
 * Only holds two Inspector-assigned sprites for multiball child orbs; it has no behaviour of its
 * own.
 */
using UnityEngine;

public class NewSpritesForMultiballs : MonoBehaviour
{
    public Sprite multiballChildSprite1;
    public Sprite multiballChildSprite2;
}
