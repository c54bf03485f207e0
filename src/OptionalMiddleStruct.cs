/*
 * Value type bundling a name, a color and a drag value; assignment copies all three.
 */
using UnityEngine;

public struct OptionalMiddleStruct {
    public string name;
    public Color color;
    public float drag;
}
