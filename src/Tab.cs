/*
 * Serializable grouping of one tab's button, its two backgrounds and its content object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Tab
{
    public Button TabButton;
    public Image TabBackground;
    public Image TabContentBackground;
    public GameObject TabContent;
}
