namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel
{
    /// <summary>
    /// Values are listed in the order the client sends them during setup.
    /// </summary>
    internal enum ProxyCommanderMessageType
    {
        HandShake,                  //Do version checking
        VerifyInterfaceIntegrity,   //Do function signature checking
        InitializeExecutor,         //Begin InvokeFunction() calls
        InvokeFunction,             //Do an actual function call
    }
}
