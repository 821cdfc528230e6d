/*
 * Four swipe directions numbered from zero, with Unknown set at 255.
 */
using UnityEngine;

public enum SwipeType
{
    Left = 0,
    Right,
    Up,
    Down,
    Unknown = 0xFF
}
