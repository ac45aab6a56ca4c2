/*
 * Outcome codes for server responses; callers treat only Success as success.
 */
namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal enum ProxyCommanderResponseStatus
    {
        Failed,
        Success,
        InternalError,      //Internal error
    }
}
