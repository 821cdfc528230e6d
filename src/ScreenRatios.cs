/*
 * Six named aspect ratios, split into normal and wide shapes.
 */
using UnityEngine;

public enum ScreenRatios
{
    Normal4x3,
    Normal5x4,
    Wide16x9,
    Wide16x10,
    Wide15x10,
    Wide5x3
}
