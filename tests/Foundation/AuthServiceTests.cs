/*
 * Checks that the auth service waits for its adapter's asynchronous answer and returns it, and
 * that an adapter failure reaches the caller. EchoAdapter echoes the nonce back after a short
 * delay and throws when a request carries no signature.
 */
using System;
using System.Threading.Tasks;
using Torronix.ApciPlus.AuthService;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class AuthServiceTests
    {
        private class EchoAdapter : IAuthServiceAdapter
        {
            public async Task<AuthRespMsg> Request(AuthReqMsg1 req)
            {
                await Task.Delay(10);
                if (req.signature == null)
                {
                    throw new InvalidOperationException("unsigned");
                }

                return new AuthRespMsg { header = new AuthMsgHeader { type = (byte)MessageType.AuthResp }, nonce = req.nonce };
            }
        }

        [Fact]
        public void RequestBlocksUntilTheAdapterAnswersAndSurfacesItsFailure()
        {
            var service = new AuthService(new EchoAdapter());
            var request = new AuthReqMsg1 { header = new AuthMsgHeader { type = (byte)MessageType.AuthReq1 }, nonce = 0x12345678, signature = new byte[64], sign_length = 64 };

            var response = service.Request(request);

            // The adapter sets the type to MessageType.AuthResp, so this expects that member's
            // value to be 3.
            Assert.Equal(3, response.header.type);
            Assert.Equal(request.nonce, response.nonce);
            // A default request has a null signature, so the adapter throws. The test expects the
            // failure wrapped in an AggregateException, as blocking on a task's result wraps it.
            var error = Assert.Throws<AggregateException>(() => service.Request(new AuthReqMsg1()));
            Assert.IsType<InvalidOperationException>(error.GetBaseException());
        }
    }
}
