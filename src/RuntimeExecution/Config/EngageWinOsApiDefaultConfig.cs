 /*
  * Supplies the interface and implementation identity that RuntimeExecutor.Start loads, pairing
  * WinOsApiInterface with WinOsApiExecutor.
  */
 using System;

 using Taldaro.Engage.RuntimeExecution.Core;
 using Taldaro.Engage.WinOsApi.Api.Core;

 namespace Taldaro.Engage.RuntimeExecution.Config
 {
     class EngageWinOsApiDefaultConfig : RuntimeExecutorConfig
     {
         public string InterfaceId { get; } = "EngageWinOsApiInterface";
         public Version InterfaceVersion { get; } = new Version("1.0");
         public Type InterfaceType { get; } = typeof(WinOsApiInterface);
         public string ImplementationId { get; } = "EngageWinOsApiDefaultImplementation";
         public Version ImplementationVersion { get; } = new Version("1.0");
         public Type ImplementationType { get; } = typeof(WinOsApiExecutor);
         public bool AutoStart { get; set; } = true;
         /// <summary>
         /// A new array is built on each read, so an AutoStart change made before Start takes
         /// effect. Its single bool is passed to Activator.CreateInstance and binds to the
         /// WinOsApiExecutor(bool autoStart) constructor.
         /// </summary>
         public object[] ImplementionInitParams
         {
             get
             {
                 return new object[] { 
                     AutoStart
                 };
             }
         }
     }
 }
