/*
 * A chip's definition, with nothing beyond what BaseItem holds.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class ChipDef : BaseItem
    {
    }
}
