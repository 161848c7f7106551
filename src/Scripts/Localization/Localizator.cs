/*
 * Scene-wide localization service: the first Localizator to wake becomes the static Instance, and
 * on Start it indexes its language assets by LanguageID. Translation lookups take either an
 * explicit language or the player's saved language. They read the UI, common or dialog table of
 * that asset and return the key itself when the language is not indexed. The remaining getters
 * scan the serialized list directly, so they work even before Start has built the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Localizator : MonoBehaviour
{
    private static Localizator instance;
    public static Localizator Instance 
    {
		get {return instance;}
	}

    public List<SO_LanguageList> languagesList = new List<SO_LanguageList>();
    Dictionary<LanguageID, SO_LanguageList> languagesDict = new Dictionary<LanguageID, SO_LanguageList>();


    void Awake()
    {
        // A later duplicate removes only this component, not its GameObject, and leaves the
        // existing instance in place.
        if (instance != null)
        {
			Destroy (this);
            return;
        }

        instance = this;
    }

    private void Start() 
    {
        // Runs after every Awake, so lookups made earlier find an empty dictionary and return the
        // key unchanged.
        Init();    
    }


    public void Init()
    {
        foreach (SO_LanguageList item in languagesList)
        {
            item.Init();
            // Dictionary.Add throws on a repeated key, so each asset in languagesList needs a
            // distinct languageID.
            languagesDict.Add(item.languageID, item);
        }
    }

    #region Get Translation Function

    public delegate string GetTranslationFunc(string key);

    public string GetTranslation(LanguageID id, string key)
    {
        if (languagesDict.ContainsKey(id))
            return languagesDict[id].Translation.GetTranslation(key);

        return key;
    }

    public string GetTranslationUI(LanguageID id, string key)
    {
        if (languagesDict.ContainsKey(id))
            return languagesDict[id].Translation_UI.GetTranslation(key);

        return key;
    }

    public string GetTranslation(string key)
    {
        // With no PlayerData loaded, the cast of 0 yields LanguageID.EN, the first enum member.
        LanguageID currentLangID = (LanguageID)(PlayerData.Instance != null ? PlayerData.Instance.language : 0);

        if (languagesDict.ContainsKey(currentLangID))
            return languagesDict[currentLangID].Translation.GetTranslation(key);

        return key;
    }

    public string GetTranslationUI(string key)
    {
        LanguageID currentLangID = (LanguageID)(PlayerData.Instance != null ? PlayerData.Instance.language : 0);

        if (languagesDict.ContainsKey(currentLangID))
            return languagesDict[currentLangID].Translation_UI.GetTranslation(key);

        return key;
    }

    public string GetTranslationDialogs(string key)
    {
        LanguageID currentLangID = (LanguageID)(PlayerData.Instance != null ? PlayerData.Instance.language : 0);

        if (languagesDict.ContainsKey(currentLangID))
            return languagesDict[currentLangID].TranslationDialogs.GetTranslation(key);

        return key;
    }

    #endregion



    #region Common Get Functions

    public TMP_FontAsset Get_TMP_Asset(LanguageID id)
    {
        if (languagesDict.ContainsKey(id))
            return languagesDict[id].TMP_Asset;

        return null;
    }

    /// <summary>
    /// Returns the position in languagesList, or -1 when no asset has this ID.
    /// </summary>
    public int IndexLanguage(LanguageID id)
    {
        for (int i = 0; i < languagesList.Count; i++)
        {
            if (languagesList[i].languageID == id)
                return i;
        }

        return -1;
    }

    public SO_LanguageList GetLanguageList(LanguageID id)
    {
        for (int i = 0; i < languagesList.Count; i++)
        {
            if (languagesList[i].languageID == id)
                return languagesList[i];
        }

        return null;
    }

    /// <summary>
    /// An index outside 0..Count-1 returns null rather than throwing.
    /// </summary>
    public SO_LanguageList GetLanguageList(int index)
    {
        for (int i = 0; i < languagesList.Count; i++)
        {
            if (i == index)
                return languagesList[i];
        }

        return null;
    }

    /// <summary>
    /// Hands out the live list, so changes made by the caller affect this component.
    /// </summary>
    public List<SO_LanguageList> GetLanguagesLists()
    {
        return languagesList;
    }

    public Sprite GetLanguageIcon(int index)
    {
        for (int i = 0; i < languagesList.Count; i++)
        {
            if (i == index)
                return languagesList[i].languageIcon;
        }

        return null;
    }

    public Sprite GetLanguageIcon(LanguageID id)
    {
        for (int i = 0; i < languagesList.Count; i++)
        {
            if (languagesList[i].languageID == id)
                return languagesList[i].languageIcon;
        }

        return null;
    }

    #endregion

}

public enum LanguageID
{
    EN, RU
}
