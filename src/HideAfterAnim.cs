/*
 * Each frame, deactivates its GameObject once the Animator's layer 0 is in a state named SetInvis.
 */
using UnityEngine;

public class HideAfterAnim : MonoBehaviour
{
    private Animator _anim;

    void Start()
    {
        _anim = GetComponent<Animator>();
    }

    void Update()
    {
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("SetInvis"))
        {
            transform.gameObject.SetActive(false);
        }
    }
}
