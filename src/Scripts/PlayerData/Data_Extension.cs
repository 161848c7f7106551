/*
 * Defines serializable save records, a string ID paired with an int and a per-vehicle entry, plus
 * linear-search extensions over lists of them. Lookups match IDs exactly and stop at the first
 * hit.
 */
using System.Collections.Generic;
using UnityEngine;

#region  DataBase String-Int
[System.Serializable]
public class String_Int
{
    public string id;
    public int value;

    public String_Int(string _id, int _value)
    {
        id = _id;
        value = _value;
    }
}
#endregion

#region  Цветметы
[System.Serializable]
public class Vehicle_SaveData
{
    public string vehicleID;
    public string materialID;
    public List<int> brokenPartsIndexes = new List<int>();
    public Vector3 lastPosition;
    public Vector3 lastEuler;

    public Vehicle_SaveData(string _vehicleID)
    {
        vehicleID = _vehicleID;
    }

    /// <summary>
    /// Compares only vehicleID and materialID; broken parts and the stored position are ignored.
    /// </summary>
    public bool IsEqual(Vehicle_SaveData other)
    {
        if (vehicleID == other.vehicleID && materialID == other.materialID)
            return true;
        
        return false;
    }
}
#endregion

#region  Extensions
public static class PlayerData_Extension 
{
    public static bool HasID(this List<String_Int> list,  string _id)
    {
        for (int i = 0; i < list.Count; i++) 
        {
            if (list[i].id == _id)  
                return true;
        }

        return false;
    }

    public static String_Int GetData(this List<String_Int> list,  string _id)
    {
        for (int i = 0; i < list.Count; i++) 
        {
            if (list[i].id == _id)  
                return list[i];
        }

        return null;
    }

    public static int GetInt(this List<String_Int> list,  string _id)
    {
        for (int i = 0; i < list.Count; i++) 
        {
            if (list[i].id == _id)          
                return list[i].value;
        }

        // A missing ID and a stored zero both return 0; use HasID to tell them apart.
        return 0;
    }

    /// <summary>
    /// Adds to the first entry with this ID, or appends one holding addValue; for example, calling
    /// with ("coins", 5) twice gives a single entry of 10.
    /// </summary>
    public static void AddDataUnique(this List<String_Int> list, string _id, int addValue)
    {
        for (int i = 0; i < list.Count; i++) 
        {
            if (list[i].id == _id)
            {
                list[i].value += addValue;
                return;
            }
        }

        String_Int newData = new String_Int(_id, addValue);
        list.Add(newData);
    }

    /// <summary>
    /// Counts every entry with this vehicle ID, so each duplicate adds one.
    /// </summary>
    public static int Purchased(this List<Vehicle_SaveData> list,  string _id)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++) 
        {
            if (list[i].vehicleID == _id)  
                count++;
        }

        return count;
    } 
}
#endregion
