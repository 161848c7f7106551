/*
 * Starts one-shot coroutines on a MonoBehaviour that wait a number of seconds or until the end of
 * the frame and then run an action. IsVisible only reports activeInHierarchy, not whether anything
 * renders.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public static class Extensions
{
    public static Coroutine StartTimer(this MonoBehaviour mono, float seconds, UnityAction action)
    {
        return mono.StartCoroutine(Timer(new WaitForSeconds(seconds), action));
    }

    public static Coroutine StartTimerForEndOfFrame(this MonoBehaviour mono, UnityAction action)
    {
        return mono.StartCoroutine(Timer(new WaitForEndOfFrame(), action));
    }

    static IEnumerator Timer(YieldInstruction wait, UnityAction action)
    {
        yield return wait;
        // A null action is skipped once the wait ends.
        action?.Invoke();
    }

    public static bool IsVisible(this GameObject gameObject)
    {
        return gameObject.activeInHierarchy;
    }
}
