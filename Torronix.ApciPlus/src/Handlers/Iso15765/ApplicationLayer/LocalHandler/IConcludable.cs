/*
 * Lets an implementer be told to conclude its functional request handler.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal interface IConcludable
    {
        void ConcludeFunctionalRequestHandler();
    }
}
