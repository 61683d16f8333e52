/*
 * Holds the rows that LocalizationData indexes by key, the last row winning for a repeated key.
 */
using System;
using System.Collections.Generic;

namespace LordaraLib.SharedLogic.Defs
{
    // The game's localization table.
    [Serializable]
    public class LocalizationDefContainer
    {
        public List<LocalizationDef> LocalizationDef = new List<LocalizationDef>();
    }
}
