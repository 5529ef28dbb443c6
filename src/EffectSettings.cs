/*
 * Holds one visibility flag, which is true by default.
 */
using UnityEngine;

public class EffectSettings : MonoBehaviour {
    public bool IsVisible = true;
}
