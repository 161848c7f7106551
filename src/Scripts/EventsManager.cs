/*
 * Single-instance signal hub. Listeners register UnityActions per EventSignal with Add_SLOT,
 * Send_SIGNAL invokes them in registration order, and Remove_SLOT unregisters them. The first
 * instance to run Awake becomes Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventsManager : MonoBehaviour
{
    private Dictionary<EventSignal, List<UnityAction>> slots = new Dictionary<EventSignal, List<UnityAction>>();
    private static EventsManager instance;
    public static EventsManager Instance => instance;

    private void Awake()
    {
        if (instance != null)
        {
            // Destroy(this) removes only this component from a later duplicate; its GameObject
            // stays.
            Destroy(this);
            return;
        }

        instance = this;
    }

    public void Add_SLOT(EventSignal signal, UnityAction slot)
    {
        // Registering the same action twice for one signal is ignored, so each action runs at most
        // once per send.
        if (slots.ContainsKey(signal)) if (slots[signal].Contains(slot)) return;

        if (!slots.ContainsKey(signal)) slots.Add(signal, new List<UnityAction>());

        slots[signal].Add(slot);
    }

    public void Send_SIGNAL(EventSignal signal)
    {
        // A signal with no registered actions does nothing.
        if (!slots.ContainsKey(signal)) return;

        for (int i = 0; i < slots[signal].Count; i++)
            if (slots[signal][i] != null) slots[signal][i].Invoke();
    }

    public void Remove_SLOT(EventSignal signal, UnityAction slot)
    {
        if (slots.ContainsKey(signal) && slots[signal].Contains(slot)) slots[signal].Remove(slot);
    }
}

public enum EventSignal
{
    ChangeLanguage
}
