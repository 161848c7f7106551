/*
 * Routes a string key to UnityEvents configured in a list. OnAnimationEvent invokes every entry
 * whose key matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventsListener : MonoBehaviour
{
    /// <summary>
    ///     ping events in this сlass
    /// </summary>
    /// <param name="key"></param>
    public void OnAnimationEvent(string key)
    {
        foreach (String_Event str_event in events)
        {
            // All matches fire in list order, so a key listed twice triggers both entries. Entries
            // with null actions are skipped.
            if(str_event.key == key && str_event.actions != null)
            {
                str_event.actions.Invoke();
            }
        }
    }

    public List<String_Event> events = new List<String_Event> ();
}

[System.Serializable]
public class String_Event
{
    public string key;
    public UnityEvent actions;
}
