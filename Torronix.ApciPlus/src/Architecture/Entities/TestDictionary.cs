/*
 * Keyed collection of on-vehicle tests, each keyed by its test's id code, so adding a second test
 * with the same code throws.
 */
using System;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Architecture.Entities
{
    [Serializable()]
    public class TestDictionary : KeyedCollection<string, IOnVehicleTest>
    {
        protected override string GetKeyForItem(IOnVehicleTest item)
        {
            return item.Test.Id.Code;
        }
    }
}
