/*
 * Lets a component register with a scheduler and leave it again through SignUp and SignOff.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    using Torronix.ApciPlus.Utilities;

    internal interface IScheduler
    {
        void SignUp();
        void SignOff();
    }
}
