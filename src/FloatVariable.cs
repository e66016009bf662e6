using UnityEngine;

[CreateAssetMenu]
public class FloatVariable : ScriptableObject
{
    public delegate void ValueChanged(float newVal, float oldVal);

    public ValueChanged onValueChanged;

    [SerializeField]
    private float _initialValue;


    public float max = float.MaxValue;
    public float min = 0f;

    /// <summary>
    /// <para>Used if you want a flexible max value instead of a static limit, like the ability to increase max HP.</para>
    /// <para><b>WARNING: Do not set this to be the same object this float is in when using it on a ScriptableObject.</b></para>
    /// </summary>
    [SerializeField]
    [Tooltip("Used if you want a flexible max value instead of a static limit, like the ability to increase max HP.")]
    private FloatVariable _maxVariable;

    [System.NonSerialized]
    private float _value;

    /// <summary>
    /// The current value of this variable.
    /// </summary>
    public float Value
    {
        get { return _value; }
    }

    public float Add(float val)
    {
        float oldVal = _value;

        // Add clamps to the linked max variable when one is set, and to max otherwise.
        float maximum = _maxVariable == null ? max : _maxVariable.Value;

        // For example, with min 0, max 10 and a value of 8, Add(5) gives 10 and Add(-20) gives 0.
        _value = Mathf.Clamp(_value + val, min, maximum);
        
        onValueChanged?.Invoke(_value, oldVal);

        return _value;
    }

    public void AddVoid(float val)
    {
        Add(val);
    }

    public float Subtract(float val)
    {
        return Add(-val);
    }

    public void Reset()
    {
        // Reset restores the initial value without clamping and without raising onValueChanged.
        _value = _initialValue;
    }

    public void Set(float value)
    {
        // Unlike Add, Set and SetInitialValue ignore the max field and cap only by the linked
        // variable, and they do not notify listeners.
        float maximum = _maxVariable == null ? float.MaxValue : _maxVariable.Value;
        
        _value = Mathf.Clamp(value, min, maximum);
    }

    public void SetInitialValue(float val)
    {
        float maximum = _maxVariable == null ? float.MaxValue : _maxVariable.Value;

        _initialValue = Mathf.Clamp(val, min, maximum);
    }
}
