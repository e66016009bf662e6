/*
 * On start, each assigned animator gets its running flag set, and its transform is tweened right
 * by moveOffset over that group's own duration.
 */
using DG.Tweening;
using UnityEngine;

public class MIXMakeDudesRun : MonoBehaviour
{
    public float moveOffset = 20f;

    public float peglinMoveTime = 10f;
    public float playerMoveTime = 8f;
    public float enemyMoveTime = 10f;

    public Animator peglin;
    public Animator[] playerCharacters;
    public Animator[] enemies;

    private void Start()
    {
        peglin.SetBool("moving", true);
        peglin.transform.DOMoveX(peglin.transform.position.x + moveOffset, peglinMoveTime).SetEase(Ease.Linear);
        foreach (Animator playerCharacter in playerCharacters)
        {
            playerCharacter.SetBool("moving", true);
            playerCharacter.transform.DOMoveX(playerCharacter.transform.position.x + moveOffset, playerMoveTime).SetEase(Ease.Linear);
        }
        foreach (Animator enemy in enemies)
        {
            // Enemies use a differently named animator parameter and the default ease, while
            // peglin and the player characters move linearly.
            enemy.SetBool("Running", true);
            enemy.transform.DOMoveX(enemy.transform.position.x + moveOffset, enemyMoveTime);
        }
    }
}
