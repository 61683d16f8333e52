/*
 * Thin wrapper over PlayerPrefs. Unity writes the values to disk on quit or when PlayerPrefs.Save
 * is called.
 */
using UnityEngine;

namespace DesertWars
{
    // The device's key-value storage, kept in PlayerPrefs.
    public class Storage
    {
        public string GetString(string key, string defaultValue)
        {
            // Returns defaultValue for a key that was never set.
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }
    }
}
