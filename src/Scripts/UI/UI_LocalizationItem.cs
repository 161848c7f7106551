/*
 * Keeps a TextMeshPro label translated. The key comes from the inspector or the label's initial
 * text. A coroutine waits for the event manager and then the Localizator, picks a lookup table by
 * type and refreshes the text. It re-translates on each ChangeLanguage signal and unsubscribes
 * when destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UI_LocalizationItem : MonoBehaviour
{
    public TextMeshProUGUI tmp;
    public string key;

    public string type = "ui";

    bool em_inited;
    bool loc_inited;
    bool inited;

    Localizator.GetTranslationFunc translateFunc;

    void Awake()
    {
        Init();  
    }

    void Init()
    {
        if (inited)
            return;

        inited = true;

        if (tmp == null)
            tmp = gameObject.GetComponent<TextMeshProUGUI>();

        // Capturing the text in Awake, before any translation, keeps the untranslated key.
        if (key == "")
            key = tmp.text;

        if (PlayerData.Instance != null)
            UpdateLocalizationData();
    }

    IEnumerator Start()
    {
        while(!em_inited)
        {
            // Polls once per physics step until the singleton exists, since Awake order between
            // objects is not guaranteed.
            yield return new WaitForFixedUpdate();
            if (EventsManager.Instance != null)
            {
                em_inited = true;
                EventsManager.Instance.Add_SLOT(EventSignal.ChangeLanguage, UpdateLocalizationData);
            }
        }

        while(!loc_inited)
        {
            yield return new WaitForFixedUpdate();
            if (Localizator.Instance != null)
            {
                loc_inited = true;

                switch (type)
                {
                    case "ui"      : translateFunc = Localizator.Instance.GetTranslationUI; break;
                    case "common"  : translateFunc = Localizator.Instance.GetTranslation;   break;
                    case "dialog"  : translateFunc = Localizator.Instance.GetTranslationDialogs; break;
                    // An unknown type leaves translateFunc null, so the label is never changed.
                    default: break;
                }
            }
        }

        UpdateLocalizationData();
    }

    public void UpdateLocalizationData()
    {
        // Does nothing until the coroutine has picked a table.
        if (loc_inited && key != "" && translateFunc != null)
            tmp.text = translateFunc(key);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.Remove_SLOT(EventSignal.ChangeLanguage, UpdateLocalizationData);
    }

}
