 /*
  * Describes an interface by id, version and type, and derives a fingerprint of its public methods
  * so a caller can check that a claimed id, version and fingerprint match this interface.
  * GetInterfaceSignature sorts the method signature strings, joins them with '|' and hashes the
  * result with Md5Hash. VerifyIntegrity compares the three values in turn and stops at the first
  * mismatch.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Text;
 using System.Reflection;

 using Serilog;


 namespace Taldaro.Engage.RuntimeExecution.Core
 {
     class InterfaceWrapper
     {
         public InterfaceWrapper(
             string interfaceId, Version interfaceVersion, Type interfaceType
         )
         {
             // Invalid arguments are logged and thrown, so every instance holds a non-empty id, a
             // version and an interface type.
             if(string.IsNullOrEmpty(interfaceId) || 
                 interfaceVersion == null || 
                 interfaceType == null)
             {
                 Log.Error("InterfaceWrapper(): Invalid parameters.");
                 throw new Exception("InterfaceWrapper(): Invalid parameters.");
             }
             if(!interfaceType.IsInterface)
             {
                 Log.Error("InterfaceWrapper(): Not an interface type.");
                 throw new Exception("InterfaceWrapper(): Not an interface type.");
             }
             InterfaceId = interfaceId;
             InterfaceVersion = interfaceVersion;
             InterfaceType = interfaceType;
         }
         public string InterfaceId { get; private set; }
         public Version InterfaceVersion { get; private set; }
         public Type InterfaceType { get; private set; }
         
         /// <summary>
         /// Unlike ImplementationWrapper.GetAllMethods, this does no filtering or error handling,
         /// and the array may be empty.
         /// </summary>
         public MethodInfo[] GetAllMethods()
         {
             var methodsInfo = InterfaceType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
             return methodsInfo;
         }


         public string GetInterfaceSignature()
         {
             var methodsInfo = GetAllMethods();
             // An interface with no public methods has no signature and yields null.
             if(methodsInfo.Length == 0)
             {
                 return null;
             }
             var methodSignatures = new List<string>();
             foreach(var method in methodsInfo)
             {
                 methodSignatures.Add(method.GetMethodSignature());
             }
             // Sort the method signature before calculating hash to same order is ensured
             methodSignatures.Sort();

             // Concatenate into 1 string
             var methodSignaturesStringBuilder = new StringBuilder();
             foreach(var methodSignature in methodSignatures)
             {
                 methodSignaturesStringBuilder.Append(methodSignature);
                 methodSignaturesStringBuilder.Append('|');
             }
             // Every signature was followed by '|', so shortening the builder by one drops the
             // last separator. For example, signatures B and A sort to A, B and become A|B before
             // hashing.
             var methodSignaturesString = methodSignaturesStringBuilder.Length;
             methodSignaturesStringBuilder.Length = methodSignaturesString - 1;
             
             // The hash of the concatenated method signature is the interface signature
             return Cryptography.Md5Hash.HashString(methodSignaturesStringBuilder.ToString());
         }

         public bool VerifyIntegrity(string interfaceId, Version interfaceVersion, string interfaceSignature)
         {
             if(interfaceId != InterfaceId)
             {
                 Log.Warning("Verify Interface Integrity: Unmatched interface id.");
                 return false;
             }
             // Version's != operator compares values, so equal versions held by different
             // instances pass. A null argument fails against the non-null stored version.
             if(interfaceVersion != InterfaceVersion)
             {
                 Log.Warning("Verify Interface Integrity: Unmatched interface version.");
                 return false;
             }
             // The signature is recomputed on each call rather than stored.
             if(interfaceSignature != GetInterfaceSignature())
             {
                 Log.Warning("Verify Interface Integrity: Unmatched interface signature.");
                 return false;
             }
             return true;
         }
     }
 }
