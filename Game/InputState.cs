/*
 * Names the three phases of a button press: pressed, held and released.
 */
using System;
using UnityEngine;

[Serializable]
public enum InputState
{
    Down,
    Held,
    Up
}
