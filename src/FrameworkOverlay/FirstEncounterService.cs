namespace FrameworkOverlay
{
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

/// <summary>
/// Counts how often each event ID was seen and saves after each change.
/// </summary>
public sealed class FirstEncounterService : Service, ISavable, ISerializable
{
    Dictionary<string, int> m_encounters = new Dictionary<string, int>();

    // Service override methods.
    // -------------------------
    public override void OnCompleteInitialisation()
    {
        this.RegisterCaching();
    } // End of OnCompleteInitialisation().

    public object Serialize()
    {
        Dictionary<string, object> dictionaryEncounters = new Dictionary<string, object>();

        foreach(var encounter in m_encounters)
        {
            dictionaryEncounters.Add(encounter.Key, encounter.Value);
        }

        return dictionaryEncounters;
    } // End of Serialize().

    public void Deserialize(object data)
    {
        m_encounters.Clear();
        // The dictionary is replaced by the parsed save data, so keys missing there are dropped.
        m_encounters = JsonWrapper.AsDictionary<string, int>(data);
    } // End of Deserialize().

    // Adds an event as already encountered.
    public void SetEncountered(string eventID)
    {
        // Counts from 1: an unseen ID becomes 1 and an ID seen twice becomes 3.
        m_encounters.AddOrUpdate(eventID, GetNumberOfTimesEncountered(eventID)+1);
        this.Save();
    } // End of SetEncountered().

    // Removes the specified encounter from the service
    public void RemoveEncounter(string eventID)
    {
        m_encounters.RemoveIfContained(eventID);
        this.Save();
    }

    // Clears all encounters
    public void ClearEncounters()
    {
        m_encounters.Clear();
        this.Save();
    } // End of ClearEncounters().

    // Returns whether an event has been encountered or not.
    public bool IsEncountered(string eventID)
    {
        return GetNumberOfTimesEncountered(eventID) > 0;
    } // End of IsEncountered().

    // Returns the number of times an event was encountered.
    public int GetNumberOfTimesEncountered(string eventID)
    {
        int timesEncountered = 0;

        // An unknown ID counts as 0 and is not added.
        if (m_encounters.ContainsKey(eventID))
        {
            timesEncountered = m_encounters[eventID];
        }

        return timesEncountered;
    }
} // End of class FirstEncounterService.
}
