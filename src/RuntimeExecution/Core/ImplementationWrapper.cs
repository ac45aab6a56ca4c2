 /*
  * Describes one concrete implementation of an interface and picks out the public methods that the
  * implementation shares with that interface. The constructor rejects bad input by logging and
  * throwing, so every instance holds a non-empty id, a version, an interface type and a
  * non-abstract type assignable to it. GetAllMethods matches the two types' methods by signature
  * text, and RuntimeExecutor builds its hash-keyed method table from that list.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Reflection;

 using Serilog;

 namespace Taldaro.Engage.RuntimeExecution.Core
 {
     class ImplementationWrapper
     {
         public ImplementationWrapper(
             string implementationId,
             Version implementationVersion,
             Type interfaceType,
             Type implementationType
         )
         {
             // A null or empty id, or any null argument, fails here before the type checks, which
             // would otherwise dereference the null types.
             if(string.IsNullOrEmpty(implementationId) || 
                 implementationVersion == null ||
                 interfaceType == null || 
                 implementationType == null)
             {
                 Log.Error("ImplementationWrapper(): Invalid parameters.");
                 throw new Exception("ImplementationWrapper(): Invalid parameters.");
             }
             if(!interfaceType.IsInterface)
             {
                 Log.Error("ImplementationWrapper(): Not an interface type.");
                 throw new Exception("ImplementationWrapper(): Not an interface type.");
             }
             if(!interfaceType.IsAssignableFrom(implementationType))
             {
                 Log.Error("ImplementationWrapper(): Does not implement the interface type.");
                 throw new Exception("ImplementationWrapper(): Does not implement the interface type.");
             }
             // Abstract types are refused because Activator.CreateInstance cannot build them when
             // RuntimeExecutor.Start instantiates this type.
             if(implementationType.IsAbstract)
             {
                 Log.Error("ImplementationWrapper(): Implementation type is abstract.");
                 throw new Exception("ImplementationWrapper(): Implementation type is abstract.");
             }
             
             ImplementationId = implementationId;
             ImplementationVersion = implementationVersion;
             InterfaceType = interfaceType;
             ImplementationType = implementationType;
         }

         public string ImplementationId { get; private set; }
         public Version ImplementationVersion { get; private set; }
         public Type InterfaceType { get; private set; }
         public Type ImplementationType { get; private set; }

         public MethodInfo[] GetAllMethods()
         {
             try
             {
                 List<MethodInfo> methodList = new List<MethodInfo>();

                 // Both lists hold public static and instance methods. For the implementation this
                 // includes inherited public members such as those of object, which are kept only
                 // if the interface declares the same signature.
                 var interfaceMethods = InterfaceType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                 var implementationMethods = ImplementationType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);

                 // Only the keys are used, as a set of signatures. Add throws on a repeated
                 // signature, which lands in the catch and makes the method return null.
                 var interfaceMethodSignatures = new Dictionary<string, string>();
                 foreach(var method in interfaceMethods)
                 {
                     string methodSignature = method.GetMethodSignature();
                     interfaceMethodSignatures.Add(methodSignature, string.Empty);
                 }
                 foreach(var method in implementationMethods)
                 {
                     string methodSignature = method.GetMethodSignature();
                     // Matching uses MethodInfo.ToString text, which carries return type, name and
                     // parameter types but no declaring type. An implementation method shown as
                     // Void Foo(Int32) therefore matches the interface's declaration of the same
                     // shape.
                     if(interfaceMethodSignatures.ContainsKey(methodSignature))
                     {
                         methodList.Add(method);
                     }
                 }
                 return methodList.ToArray();
             }
             catch(Exception e)
             {
                Log.Error("ImplementationWrapper: Exception in interface methods mapping: {0}.", e.Message);
                return null;
             }
         }
     }
 }
