/*
 * Player settings and progress, kept in a static Instance and saved as JSON in PlayerPrefs under
 * the record's own key. Load either replaces the passed record with the parsed save or, when
 * nothing usable is stored, applies defaults and writes them. Reset wipes progress but carries
 * over sound, music and language.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public static PlayerData _instance;
    public static PlayerData Instance 
	{
		get { return _instance; }
        set { _instance = value; }
	}

    public string key;

    public float  Sound = 0.5f;
    public float  Music = 0.35f;
    public float  CameraSpeed = 0.5f;
    public LanguageID language = LanguageID.EN; 

    public bool showMessage_Parts    = true;
    public bool showMessage_Lotuses  = true;

    public int levelNum;
    public int collectedParts;
    public int collectedNotes;
    public int collectedLotuses;

#region  Init
    public PlayerData(string _key)
    {
        key = _key;
    }

    public void Init(InitPlayerData initData = null)
    {
        if (initData != null)
        {
            language = initData.defaultLanguage;
        }
    }

    [System.Serializable]
    public class InitPlayerData
    {
        public LanguageID defaultLanguage;
    } 

    public static void Load(ref PlayerData data, InitPlayerData initData = null)
    {
        // An absent key yields the given empty default, which leads to the defaults branch.
        string str = PlayerPrefs.GetString(data.key, "");
        
        if (str != null && str.Length > 0)
        {
            // The parsed record also carries its own key field from the saved JSON.
            var loadData = JsonUtility.FromJson<PlayerData>(str);
            if (loadData == null)
            {
                data.Init(initData);
                data.SaveData();

                Instance = data;

                return;
            }
            else
                data = loadData;

            Instance = data;
        }
        else
        {
            data.Init(initData);
            data.SaveData();

            Instance = data;
        }
    }
#endregion

#region Save & Reset
    public void SaveData()
    {
        string str = JsonUtility.ToJson(this);
        PlayerPrefs.SetString(key, str);
        PlayerPrefs.Save();
    }

    public static void Reset(ref PlayerData data, InitPlayerData initData = null)
    {
        // Captured before the wipe because Load rebuilds data from defaults.
        float newSoundValue = data.Sound;
        float newMusicValue = data.Music;
        LanguageID newLanguage = data.language;

        PlayerPrefs.DeleteKey(data.key);
        PlayerPrefs.Save();

        data = new PlayerData(data.key);
        // With the key deleted, Load takes the default branch and saves a fresh record before the
        // kept settings are restored.
        Load(ref data, initData); 

        data.Sound = newSoundValue;
        data.Music = newMusicValue;
        data.language = newLanguage;

        data.SaveData();
    }
#endregion

#region  Set Functions
    public void SetNewLanguage(LanguageID newLanguage)
    {
        language = newLanguage;
        // Listeners such as localized labels are signalled before saving, so they read the new
        // language at once.
        EventsManager.Instance.Send_SIGNAL(EventSignal.ChangeLanguage);
        SaveData();
    }
#endregion

}
