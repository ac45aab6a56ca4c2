 /*
  * Holds a single ProxyCommanderServer for the process. The lazily built manager creates it on the
  * first read of Instance and exposes it as Main, which only the private constructor assigns.
  */
 using System;

 using Serilog;

 using Taldaro.Engage.ProxyCommander.Server;

 namespace Taldaro.Engage.ProxyCommander
 {
     class ProxyCommanderServerManager
     {
         // singleton
         private static readonly Lazy<ProxyCommanderServerManager> instance = new Lazy<ProxyCommanderServerManager>(() => new ProxyCommanderServerManager());

         private ProxyCommanderServerManager()
         {
             Main = new ProxyCommanderServer();
         }

         public static ProxyCommanderServerManager Instance
         {
             get
             {
                 return instance.Value;
             }
         }

         public ProxyCommanderServer Main { get; private set; }
     }
 }
