/*
 * Internal contract whose only member is the parameterless void Release method.
 */
namespace Torronix.ApciPlus.Architecture
{
    internal interface IReleaseBlockingCalls
    {
        void Release();
    }
}
