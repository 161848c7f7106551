/*
 * Stores translations as serializable key/value pairs that are searched linearly. Extension
 * methods look keys up in lists or arrays and reshape one table to match another table's keys.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TranslationItem 
{
    public string key;
    [TextArea]
    public string value;

    public TranslationItem(string _key, string _value)
    {
        key = _key;
        value = _value;
    }
}

public static class TranslationItem_Extension
{
    public static string GetTranslation(this List<TranslationItem> list,  string key)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // The first matching key wins; an empty value falls back to the key, so untranslated
            // entries show their key.
            if (list[i].key == key) 
                return list[i].value == "" ? key : list[i].value;
        }

        return key;
    }

    public static string GetValue(this List<TranslationItem> list,  string key)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].key == key) 
                return list[i].value;
        }

        // Unlike GetTranslation, a missing key yields an empty string, not the key.
        return "";
    }

    public static bool ContainsKey(this List<TranslationItem> list,  string key)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].key == key) 
                return true;
        }

        return false;
    }

    public static string GetTranslation(this TranslationItem[] list,  string key)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].key == key) 
                return list[i].value == "" ? key : list[i].value;
        }

        return key;
    }

    public static bool ContainsKey(this TranslationItem[] list,  string key)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].key == key) 
                return true;
        }

        return false;
    }

    public static string GetValue(this TranslationItem[] list,  string key)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].key == key) 
                return list[i].value;
        }

        return "";
    }

    /// <summary>
    /// Rebuilds list in the reference's key order: kept keys get their old value, new keys get an
    /// empty value, and keys absent from the reference are dropped. For example, list [a:"x",
    /// c:"z"] against reference [a, b] becomes [a:"x", b:""].
    /// </summary>
    public static void SynchronizeWithList(this List<TranslationItem> list, List<TranslationItem> reference)
    {
        // The old entries are copied first because list is cleared before it is refilled.
        List<TranslationItem> syncCopyList = new List<TranslationItem>();
        syncCopyList.AddRange(list);
        
        list.Clear();

        for (int i = 0; i < reference.Count; i++)
        {
            TranslationItem refItem = reference[i];
            if (syncCopyList.ContainsKey(refItem.key))
                list.Add(new TranslationItem(refItem.key, syncCopyList.GetValue(refItem.key)));
            else 
                list.Add(new TranslationItem(refItem.key, ""));
        }

        syncCopyList.Clear();
    }
}
