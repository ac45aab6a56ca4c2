 /*
  * Holds a single RuntimeExecutor for the process as Main. The manager is created lazily on the
  * first read of Instance, and the executor stays idle until Start is called.
  */
 using System;

 using Serilog;


 using Taldaro.Engage.RuntimeExecution.Core;


 namespace Taldaro.Engage.RuntimeExecution
 {
     class RuntimeExecutorManager
     {
         // singleton
         private static readonly Lazy<RuntimeExecutorManager> instance = new Lazy<RuntimeExecutorManager>(() => new RuntimeExecutorManager());

         private RuntimeExecutorManager()
         {
             Main = new RuntimeExecutor();
         }

         public static RuntimeExecutorManager Instance
         {
             get
             {
                 return instance.Value;
             }
         }

         public RuntimeExecutor Main { get; private set; }
     }
 }
