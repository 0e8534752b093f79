/*
 * Base server addresses for each environment; FidoClient appends the service path to whichever one
 * it is given.
 */
namespace Torronix.Apis.Fido
{

    public static class FidoServerUrl
    {
        public const string QA = "https://metadata-qa.example/Fido.Server.Staging";
        public const string QA2 = "https://metadata-qa.example/Fido.Server.Staging2";
        public const string PROD = "https://metadata.example/Fido.Server";
        public const string DEV = "http://dev-server.example/Fido.Server";
    }
}
