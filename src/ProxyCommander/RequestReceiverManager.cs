 /*
  * Holds a single RequestReceiver for the process, named FromMainApp. The manager is built lazily
  * on the first read of Instance, and only its private constructor assigns the receiver.
  */
 using System;

 using Serilog;

 using Taldaro.Engage.ProxyCommander.Server;


 namespace Taldaro.Engage.ProxyCommander
 {
     class RequestReceiverManager
     {
         // singleton
         private static readonly Lazy<RequestReceiverManager> instance = new Lazy<RequestReceiverManager>(() => new RequestReceiverManager());

         private RequestReceiverManager()
         {
             FromMainApp = new RequestReceiver();
         }

         public static RequestReceiverManager Instance
         {
             get
             {
                 return instance.Value;
             }
         }

         public RequestReceiver FromMainApp { get; private set; }
     }
 }
