/*
 * The security data of one MSW, one entry per access level: data[accessLevel] gives what unlocks
 * that level, and Contains(accessLevel) tells whether the level is known.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Tea2Plus
{
    [Serializable]
    public class LevelSecurityData : KeyedCollection<byte, ISecurityData>
    {
        public LevelSecurityData()
        {
        }

        public LevelSecurityData(IEnumerable<ISecurityData> securityData)
        {
            foreach (ISecurityData data in securityData)
            {
                Add(data);
            }
        }

        protected override byte GetKeyForItem(ISecurityData item)
        {
            return item.AccessLevel;
        }
    }
}
