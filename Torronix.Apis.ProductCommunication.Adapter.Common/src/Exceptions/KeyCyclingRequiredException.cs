/*
 * Declares an exception with only a parameterless constructor, so its type is the only information
 * it carries.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class KeyCyclingRequiredException : Exception
    {
        public KeyCyclingRequiredException()
        {
        }
    }
}
