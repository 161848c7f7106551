/*
 * Keeps an inspector-editable list of saved animation curve entries, each holding a clip, a
 * property name and a curve, and finds an entry by id. A context-menu command appends the current
 * fields as a new entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationCurvesTool : MonoBehaviour
{
    [SerializeField] private AnimationClip clip;
    [SerializeField] private string property;
    [SerializeField] private AnimationCurve curve;

    [ContextMenu(nameof(GetCurve))]
    public void GetCurve()
    {
    }

    [ContextMenu(nameof(ShowProperty))]
    public void ShowProperty()
    {
    }


    /// <summary>
    ///     Save this curve with all this field and stock
    /// </summary>
    [ContextMenu("SaveInList")]
    public void SaveCurrentData()
    {
        // A missing clip or curve logs an error and leaves the saved list unchanged. After both
        // checks pass, the curve is rebuilt from its key array, so the saved entry does not share
        // the inspector's curve object.
        if (clip == null)
        {
            Debug.LogError("No animation clip selected.");
            return;
        }

        if (curve == null)
        {
            Debug.LogError("Curve is null.");
            return;
        }

        // Create saved data entry
        AnimationCurveData savedData = new AnimationCurveData
        {
            clip = clip,
            curve = new AnimationCurve(curve.keys),
            property = property
        };

        // Add to saved list
        saved.Add(savedData);
    }

    /// <summary>
    /// Entries are appended in save order, and nothing removes duplicates.
    /// </summary>
    public List<AnimationCurveData> saved = new List<AnimationCurveData> ();

    /// <summary>
    /// Linear search that returns the first entry whose id matches. Returns null when no entry
    /// matches or the list is empty.
    /// </summary>
    public AnimationCurveData GetDataByID(string id)
    {
        for (int i = 0; i < saved.Count; i++)
        {
            if (saved[i].id == id)
            {
                return saved[i];
            }
        }
        return null;
    }

}

[System.Serializable]
public class AnimationCurveData
{
     
    public string id;
    public AnimationClip clip;
    public string property;

    public AnimationCurve curve;

}
