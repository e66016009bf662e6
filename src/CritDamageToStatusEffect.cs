using Battle;
using Battle.Attacks;
using Battle.StatusEffects;
using UnityEngine;

public class CritDamageToStatusEffect : MonoBehaviour
{
    /// <summary>
    /// Both Unity callbacks in this component are empty.
    /// </summary>
    private void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
