/*
 * Fires the OrbAccepted trigger on this object's Animator each time the dialogue scenario raises
 * its orb-accepted event, listening only while the component is enabled.
 */
using DG.Tweening;
using MoreMountains.Tools;
using Peglin.OdinSerializer.Utilities;
using LORVENEX.Scenarios;
using UnityEngine;

namespace Scenarios.DoodadInteractions
{
    public class UpdateAnimatorFromScenarioEvent: MonoBehaviour
    {
        private Animator _animator;
        private static readonly int Accepted = Animator.StringToHash("OrbAccepted");
        private const string _orbAcceptedTrigger = "OrbAccepted";
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            DialogueSystemScenario.OnOrbAccepted += OrbAccepted;
        }

        private void OnDisable()
        {
            DialogueSystemScenario.OnOrbAccepted -= OrbAccepted;
        }

        private void OrbAccepted()
        {
            // The trigger is set only when the controller has a trigger parameter by that name, so
            // animators without it are left untouched.
            if (_animator.MMHasParameterOfType(_orbAcceptedTrigger, AnimatorControllerParameterType.Trigger))
            {
                _animator.SetTrigger(Accepted);
            }
        }
    }
}
