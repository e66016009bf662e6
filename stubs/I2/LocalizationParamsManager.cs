// Stand-in for I2 Localization's ILocalizationParamsManager and LocalizationParamsManager: named parameter values
// that fill the {[NAME]} tags of the translations on the same object (or everywhere, for a global manager).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);

        void SetParameterValue(string Param, string Value, bool localize = true);
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        [SerializeField] public List<ParamValue> _Params = new List<ParamValue>();

        /// <summary>A global manager registers in LocalizationManager.ParamManagers while enabled.</summary>
        public bool _IsGlobalManager;

        /// <summary>The parameter's value, or null when it is not set.</summary>
        public string GetParameterValue(string ParamName)
        {
            foreach (ParamValue param in _Params)
            {
                if (param.Name == ParamName)
                {
                    return param.Value;
                }
            }
            return null;
        }

        /// <summary>Sets the parameter; with localize, the Localize component on this object (or, for a global
        /// manager, every one) is localized again at once.</summary>
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            int index = _Params.FindIndex(p => p.Name == ParamName);
            if (index >= 0)
            {
                _Params[index] = new ParamValue { Name = ParamName, Value = ParamValue };
            }
            else
            {
                _Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
            }
            if (localize)
            {
                OnLocalize();
            }
        }

        public void OnEnable()
        {
            if (_IsGlobalManager)
            {
                DoAutoRegister();
            }
        }

        public void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public void DoAutoRegister()
        {
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        private void OnLocalize()
        {
            if (_IsGlobalManager && LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.LocalizeAll(true);
                return;
            }
            Localize localize = gameObject != null ? GetComponent<Localize>() : null;
            if (localize != null)
            {
                localize.OnLocalize(true);
            }
        }
    }
}
