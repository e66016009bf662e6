/*
 * Destroys its GameObject on the first frame the Animator's base layer is in a state named
 * destroy.
 */
using UnityEngine;

public class DestroyOnAnimation : MonoBehaviour
{
    private Animator _anim;

    void Start()
    {
        _anim = GetComponent<Animator>();
    }

    void Update()
    {
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("destroy"))
        {
            Destroy(gameObject);
        }
    }
}
