/*
 * Serialized ship data for bot selection, vignettes, display names and UI placement; only the
 * field defaults carry any logic.
 */
using System;
using UnityEngine;
using TypeName = System.String;

public class Ship : MonoBehaviour
{
    /// <summary>
    /// Defaults are set in the constructor, and values serialized in the inspector replace them
    /// when Unity loads the object.
    /// </summary>
    public Ship()
    {
        AIShouldAimWhileFiring = true;
        uiScale = 1f;
        uiOffset = Vector3.zero;
        shipFullName = string.Empty;
        shipShortName = string.Empty;
        botNamePrefix = string.Empty;
    }

    public bool botsCanSelect;
    public bool botsCanSelect_TutorialAllies;
    public bool botsCanSelect_TutorialEnemies;
    public bool canBeVignette;
    public TypeName shipFullName;
    public TypeName shipShortName;
    public TypeName botNamePrefix;
    public bool AIShouldAimWhileFiring;
    public float uiScale;
    public Vector3 uiOffset;
}
