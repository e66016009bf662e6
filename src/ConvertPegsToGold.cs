/*
 * Watches a pachinko ball's peg hits while enabled and counts only the hits on pegs that support
 * the gold type; every hitsUntilConversion such hits, the peg just hit is stored in convertPeg.
 * Dummy balls are ignored. When convertsFirstPeg is set, the first eligible peg is stored at once.
 * Editing the component pushes both tuning values into the localization parameters.
 */
using Battle;
using UnityEngine;

public class ConvertPegsToGold : MonoBehaviour
{
    private PachinkoBall _pachinkoBall;
    public GameObject goldPegPrefab;
    [Header("Conversion Params")]
    public int hitsUntilConversion = 20;
    public int extraCoinsOnConversion = 1;
    public bool convertsFirstPeg = false;
    
    private int _currentHits;
    private bool _hasHitPeg;
    [HideInInspector]
    public Peg convertPeg;

    private void OnValidate()
    {
        I2.Loc.LocalizationParamsManager locKeys = GetComponent<I2.Loc.LocalizationParamsManager>();
        if (locKeys != null)
        {
            locKeys.SetParameterValue("GOLD_PEG_CONVERT_COUNT", hitsUntilConversion.ToString());
            locKeys.SetParameterValue("EXTRA_COINS_ON_CONVERT", extraCoinsOnConversion.ToString());
        }
        else
        {
            Debug.Log(gameObject.name + " does not have loc param manager   ");
        }
    }

    private void Awake()
    {
        _pachinkoBall = GetComponent<PachinkoBall>();
    }

    private void OnEnable()
    {
        _pachinkoBall.OnPachinkoBallPegHit += PegHit;
    }

    private void OnDisable()
    {
        _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
    }

    private void PegHit(Peg peg)
    {
        if(_pachinkoBall.IsDummy){ return;}
        if (!peg.SupportsPegType(Peg.PegType.GOLD))
        {
            return;
        }
        
        // The first eligible hit is stored without adding to the count, so with 20 the next
        // conversion comes on the 20th hit after it.
        if (convertsFirstPeg && !_hasHitPeg)
        {
            convertPeg = peg;
            _hasHitPeg = true;
            return;
        }

        // Pre-increment: with 20, the 20th eligible hit stores the peg and resets the count to
        // zero.
        if (++_currentHits >= hitsUntilConversion)
        {
            convertPeg = peg;
            _currentHits = 0;
        }
    }

}
