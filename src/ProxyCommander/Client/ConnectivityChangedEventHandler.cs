namespace Taldaro.Engage.ProxyCommander.Client
{
    /// <summary>
    /// Delegate for handlers notified when the client's connectivity to the server changes
    /// </summary>
    /// <param name="connectivity">True: Connected. False: Disconnected</param>
    internal delegate void ConnectivityChangedEventHandler(bool connectivity);
}
