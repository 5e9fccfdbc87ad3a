using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Persistent singleton that plays the scale animations of windows and buttons and calls back when
/// one ends.
/// </summary>
public class UIObjectsScaler : Singleton<UIObjectsScaler>
{

    /// <summary>
    /// Window mode: Up pops the object past its size and settles at full size; Down swells it a
    /// little, then shrinks it to a small window, where it stays. Mark-up mode swells (Up) or
    /// shrinks (Down) it and returns to full size. Back returns to full size. The callback runs
    /// when the animation ends, after the delay in seconds given first.
    /// </summary>
    public void ScaleObject(GameObject obj, ScalingDirections direction, ScalingModes mode = ScalingModes.Window,
        Action callback = null, float delay = 0)
    {
        float[] steps;
        if (direction == ScalingDirections.Back)
        {
            steps = new[] {1f};
        }
        else if (mode == ScalingModes.Window)
        {
            steps = direction == ScalingDirections.Up
                ? new[] {ScalingKoefs.MiddleSizeOffset, 1f}
                : new[] {ScalingKoefs.LittleSizeOffset, ScalingKoefs.SmallWindow};
        }
        else
        {
            steps = new[] {direction == ScalingDirections.Up ? ScalingKoefs.BigMarkUp : ScalingKoefs.SmallMarkUp, 1f};
        }

        var speed = mode == ScalingModes.Window ? ScalingKoefs.WindowModeSpeed : ScalingKoefs.MarkUpModeSpeed;
        StartCoroutine(Scale(obj.transform, steps, speed, delay, callback));
    }

    /// <summary>
    /// Stops without calling back when the object is destroyed on the way.
    /// </summary>
    private IEnumerator Scale(Transform target, float[] steps, float speed, float delay, Action callback)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        foreach (var step in steps)
        {
            while (target != null && Mathf.Abs(target.localScale.x - step) > ScalingKoefs.Epsilon)
            {
                var scale = Mathf.Lerp(target.localScale.x, step, speed * Time.deltaTime);
                target.localScale = new Vector3(scale, scale, 1);
                yield return null;
            }

            if (target == null)
            {
                yield break;
            }
            target.localScale = new Vector3(step, step, 1);
        }

        if (callback != null)
        {
            callback();
        }
    }
}
