/*
 * An asset created from the UI menu that stores a normal and a pressed sprite for each of the
 * switch, xbox, ps and keyboard icon sets.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "UI/Controller Icon Mapping")]
public class ControllerIconMapping : ScriptableObject
{
    [SerializeField] Sprite _switchIcon, _switchIconPressed;
    [SerializeField] Sprite _xboxIcon, _xboxIconPressed;
    [SerializeField] Sprite _psIcon, _psIconPressed;
    [SerializeField] Sprite _keyboardIcon, _keyboardIconPressed;


    /// <summary>
    /// Getter-only properties let other code read the sprites, while only the serialized fields,
    /// set in the inspector, can change them.
    /// </summary>
    public Sprite switchIcon => _switchIcon;
    public Sprite switchIconPressed => _switchIconPressed;
    public Sprite xboxIcon => _xboxIcon;
    public Sprite xboxIconPressed => _xboxIconPressed;
    public Sprite psIcon => _psIcon;
    public Sprite psIconPressed => _psIconPressed;
    public Sprite keyboardIcon => _keyboardIcon;
    public Sprite keyboardIconPressed => _keyboardIconPressed;
}
