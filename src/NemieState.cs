/*
 * Five exclusive states: flying, dragged, tossed, walking or climbing.
 */
using UnityEngine;

public enum NemieState
{
    Flying,
    Dragged,
    Tossed,
    Walking,
    Climbing
}
