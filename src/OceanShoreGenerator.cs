/*
 * Serialized settings only: a texture, a material index, sizes, heights and ground layers, with no
 * behaviour of its own.
 */
using UnityEngine;

public class OceanShoreGenerator : MonoBehaviour
{
    public Texture2D shoreMapTex;
    public int materialIndex;

    public int shoreTexSize = 512;
    public float effectiveWidth = 1;
    public float shoreMaxHeight = 5;

    public float checkHeightAbove = 10;
    public LayerMask groundLayers = -1;
}
