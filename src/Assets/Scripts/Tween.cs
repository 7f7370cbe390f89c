/*
 * Chained setup for a timed interpolation: set the endpoints and duration, pick a curve, attach
 * handlers, then Start runs Run as a coroutine on the owner. Pick a curve and an OnUpdate handler
 * before Start, since Run calls both without checking for null.
 */
using System;
using System.Collections;
using UnityEngine;

// Moves a value from one number to another over some seconds, calling OnUpdate every frame with the eased value.
public class Tween
{
    private float from;
    private float to;
    private float seconds;
    private Func<float, float> ease;
    private Action<float> onUpdate;
    private Action onFinished;

    public Tween(float from, float to, float seconds)
    {
        this.from = from;
        this.to = to;
        this.seconds = seconds;
    }

    public Tween Linear()
    {
        ease = t => t;
        return this;
    }

    public Tween BounceOut()
    {
        ease = t =>
        {
            // Four parabolas of equal curvature; at t = 1 the last branch gives 7.5625 ×
            // (0.125/2.75)² + 0.984375 = 1.
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        };
        return this;
    }

    public Tween OnUpdate(Action<float> action)
    {
        onUpdate = action;
        return this;
    }

    public Tween OnFinished(Action action)
    {
        onFinished = action;
        return this;
    }

    public Tween Start(MonoBehaviour owner)
    {
        owner.StartCoroutine(Run());
        return this;
    }

    private IEnumerator Run()
    {
        for (float elapsed = 0f; elapsed < seconds; elapsed += Time.deltaTime)
        {
            onUpdate(from + (to - from) * ease(elapsed / seconds));
            yield return null;
        }
        // The loop ends before the eased fraction reaches 1, so this call lands exactly on the end
        // value; with zero or negative seconds it is the only update.
        onUpdate(to);
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
