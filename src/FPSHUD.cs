/*
 * An empty component listed under Utilities in the component menu.
 */
using UnityEngine;

[AddComponentMenu("Utilities/HUDFPS")]
public class FPSHUD : MonoBehaviour
{
}
