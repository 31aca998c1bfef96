/*
 * Lists facial expressions, with None as the default zero value.
 */
using UnityEngine;

public enum FacialExpression
{
    None,
    Neutral,
    Happy,
    Surprised,
    Sad,
    Angry,
    Judging,
    Scared,
    Thinking,
    Working,
    Cool
}
