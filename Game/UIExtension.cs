/*
 * Small conveniences for UI buttons and Animator parameters.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
public static class ButtonExtensions
{
    public static void SelfClick(this Button target)
    {
        // Runs the listeners directly, with no pointer event and no check of interactable.
        target?.onClick?.Invoke();
    }
}
public static class AnimatorExtensions
{
    public static bool HasParameter(this Animator _animator, string paramName)
    {
        // Exact, case-sensitive name match over parameters of every type.
        return _animator.parameters.Any(param => param.name == paramName);
    }
}
