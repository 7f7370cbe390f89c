using System;
using System.Collections;
using UnityEngine;

// Runs an action once, some seconds of game time later, as a coroutine of its owner.
public class Future
{
    public Future(MonoBehaviour owner, float seconds, Action action)
    {
        owner.StartCoroutine(Run(seconds, action));
    }

    private IEnumerator Run(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
