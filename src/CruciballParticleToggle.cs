/*
 * Shows and plays this object's particle system only when the linked level selector reports
 * cruciball as active, and stops and hides it on request.
 */
using UnityEngine;

public class CruciballParticleToggle : MonoBehaviour
{
    private ParticleSystem _cruciballParticleSystem;
    public PeglinUI.MainMenu.Cruciball.CruciballLevelSelector CruciballLevelSelector;
    private void OnEnable()
    {
        _cruciballParticleSystem = GetComponent<ParticleSystem>();
    }

    public void EnableSystem()
    {
        if (CruciballLevelSelector.GetCruciballActive())
        {
            _cruciballParticleSystem.Play();
            _cruciballParticleSystem.GetComponent<Renderer>().enabled = true;
        }
    }

    public void DisableSystem()
    {
        // Guards against a call before OnEnable has cached the system.
        if (_cruciballParticleSystem == null)
            return;
        _cruciballParticleSystem.Stop();
        _cruciballParticleSystem.GetComponent<Renderer>().enabled = false;
    }
    
}
