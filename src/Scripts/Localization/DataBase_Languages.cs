/*
 * Holds one language's localization asset: its ID, TextMeshPro font, icon, display name and three
 * key/value translation tables for UI, common text and dialogs. When SynchronizeWithBase is set
 * and a base list is assigned, each editor validation reshapes all three tables to the base list's
 * keys and keeps existing values.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LanguageList",
menuName = "База данных/Данные локализации", order = 51)]
[System.Serializable]
public class SO_LanguageList : ScriptableObject
{
    public LanguageID languageID;
    public TMPro.TMP_FontAsset TMP_Asset;
    public Sprite languageIcon;
    public string languageName;
    [Space]
    public bool SynchronizeWithBase;
    public SO_LanguageList baseList;

    [Space]
    public List<TranslationItem> Translation_UI   = new List<TranslationItem>();
    public List<TranslationItem> Translation = new List<TranslationItem>();
    public List<TranslationItem> TranslationDialogs = new List<TranslationItem>();

    public void Init()
    {
    }

    public void Validate()
    {
        // Both conditions are needed; without a base list no table is touched.
        if (SynchronizeWithBase && baseList != null)
        {
            Translation_UI.SynchronizeWithList(baseList.Translation_UI);
            Translation.SynchronizeWithList(baseList.Translation);
            TranslationDialogs.SynchronizeWithList(baseList.TranslationDialogs);
        }
    }

    private void OnValidate() 
    {
        Validate();
    }

}
