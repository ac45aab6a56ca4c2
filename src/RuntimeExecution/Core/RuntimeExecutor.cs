 /*
  * Loads an interface/implementation pair from a config, creates one implementation instance and
  * invokes its methods by hash. Start validates both wrappers, collects the implementation methods
  * that match the interface, instantiates the type with the config's init parameters and keys each
  * method by the MD5 hash of its signature text. FindMethod and InvokeMethod look methods up in
  * that table and refuse to work unless Running is set, which only a fully successful Start sets.
  * Stop and any failed Start clear all state through Reset.
  */
 using System;
 using System.Collections.Generic;
 using System.Reflection;

 using Serilog;

 namespace Taldaro.Engage.RuntimeExecution.Core
 {
     class RuntimeExecutor
     {
         /// <summary>
         /// Keyed by MethodInfo.GetMethodHash; it is null whenever the executor is not running.
         /// </summary>
         private Dictionary<string, MethodInfo> methodsMap;
         private object implementationInstance;

         public RuntimeExecutor()
         {
             implementationInstance = null;
             methodsMap = null;
             InterfaceWrapper = null;
             ImplementationWrapper = null;
             Running = false;
         }
         public ImplementationWrapper ImplementationWrapper { get; private set; }
         public InterfaceWrapper InterfaceWrapper { get; private set; }
         public bool Running { get; private set; }

         /// <summary>
         /// Wrapper constructor errors are logged here and rethrown as a generic failure that Start
         /// catches.
         /// </summary>
         private void LoadConfig(RuntimeExecutorConfig config)
         {
             try
             {
                 if(config == null)
                 {
                     throw new Exception($"Invalid config");
                 }
                 InterfaceWrapper = new InterfaceWrapper(
                     config.InterfaceId, config.InterfaceVersion, config.InterfaceType);
                 ImplementationWrapper = new ImplementationWrapper(
                     config.ImplementationId,
                     config.ImplementationVersion,
                     config.InterfaceType,
                     config.ImplementationType
                 );
             }
             catch(Exception e)
             {
                 Log.Warning("LoadConfig Error: {0}.", e.Message);
                 throw new Exception($"LoadConfig Failed");
             }
         }

         public bool Start(RuntimeExecutorConfig config)
         {
             // An executor that is already running ignores the new config and reports success, so
             // Stop must be called first to load a different config.
             if(Running)
             {
                 return true;
             }
             try
             {
                 // State is cleared first, and the catch below resets again, so a failure at any
                 // later step leaves no half-built state.
                 Reset();
                 LoadConfig(config);
                 var methodsInfo = ImplementationWrapper.GetAllMethods();
                 if(methodsInfo.Length == 0)
                 {
                     throw new Exception($"No methods exist");
                 }

                // create an instance of the implementation
                implementationInstance = Activator.CreateInstance(
                    ImplementationWrapper.ImplementationType, config.ImplementionInitParams);
                // The constructor receives config.ImplementionInitParams as its arguments; with
                // EngageWinOsApiDefaultConfig that is the AutoStart bool.
                if(implementationInstance == null)
                {
                    throw new Exception($"Failed to create an implementation instance");
                }
                // add methods to dictionary 
                methodsMap = new Dictionary<string,MethodInfo>();
                // Two signatures hashing to the same key make Add throw. This is logged and fails
                // the whole start rather than dropping a method.
                foreach(var method in methodsInfo)
                {
                    string methodId = method.GetMethodHash();
                    try
                    {
                        methodsMap.Add(methodId, method);
                    }
                    catch(Exception e)
                    {
                        Log.Error("Method hash collision: {0}, {1}.", methodId, e.Message);
                        throw new Exception($"Method hash collision");
                    }
                }
                Log.Information("RuntimeExecutor: Started.");
                // Running is set last, so it is true only once the instance and the method table
                // both exist.
                Running = true;
                return true;
             }
             catch (Exception e)
             {
                 Log.Error("RuntimeExecutor: Start Error: {0}.", e.Message);
                 Reset();
                 return false;
             }
         }

         public void Stop()
         {
             Log.Information("RuntimeExecutor: Stopped.");
             Reset();
         }

         private void Reset()
         {
             implementationInstance = null;
             methodsMap = null;
             InterfaceWrapper = null;
             ImplementationWrapper = null;
             Running = false;
         }

         /// <summary>
         /// After logging, returns null when the executor is stopped, the hash is empty or the hash
         /// is unknown.
         /// </summary>
         public MethodInfo FindMethod(string methodHash)
         {
             try
             {
                 if(!Running)
                 {
                     throw new Exception($"Executor not running");
                 }
                 if(string.IsNullOrEmpty(methodHash))
                 {
                     throw new Exception($"Invalid MethodHash");
                 }
                 MethodInfo methodInfo;
                 if(!methodsMap.TryGetValue(methodHash, out methodInfo))
                 {
                     throw new Exception($"Method not found");
                 }
                 return methodInfo;
             }
             catch (Exception e)
             {
                 Log.Error("RuntimeExecutor: FindMethod Error: {0}.", e.Message);
                 return null;
             }
         }

         public bool InvokeMethod(string methodHash, object[] parameters, out object returnValue)
         {
             try
             {
                 if(!Running)
                 {
                     throw new Exception($"Executor not running");
                 }

                 MethodInfo methodInfo = FindMethod(methodHash);
                 if(methodInfo == null)
                 {
                     throw new Exception($"Method not found");
                 }

                 // parameters must match the method's parameter list. A mismatch, or an exception
                 // thrown by the invoked method, is caught below and returns false with a null
                 // returnValue.
                 returnValue = methodInfo.Invoke(implementationInstance, parameters);
                 return true;
             }
             catch (Exception e)
             {
                 Log.Error("RuntimeExecutor: InvokeMethod Error: {0}.", e.Message);
                 returnValue = null;
                 return false;
             }
         }
     }
 }
