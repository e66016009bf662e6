// Stand-in for Febucci's Text Animator (Febucci.UI): the animator and the typewriter player that sit beside a TMP
// text. src only looks them up and turns them off; the text itself stays on the TMP component, shown at once.
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
    }

    public class TextAnimatorPlayer : MonoBehaviour
    {
    }
}
