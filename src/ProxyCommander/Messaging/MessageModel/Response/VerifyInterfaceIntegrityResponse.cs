/*
 * Reply to an interface integrity check that carries only a status: Success when verification
 * passed, Failed when it did not, and InternalError when the executor could not start.
 */
namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal class VerifyInterfaceIntegrityResponse : ProxyCommanderResponse
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.VerifyInterfaceIntegrity;

        public VerifyInterfaceIntegrityResponse(ProxyCommanderResponseStatus status)
        {
            Status = status;
        }
    }
}
