 /*
  * Gives a method a text signature from MethodInfo.ToString and a hash of that text. A null method
  * yields a null signature, which Md5Hash turns into a null hash.
  */
 using System.Reflection;

 namespace Taldaro.Engage.RuntimeExecution.Core
 {
     static class MethodInfoExtension
     {
         public static string GetMethodSignature(this MethodInfo method)
         {
             if(method == null)
             {
                 return null;
             }
             return method.ToString();
         }

         public static string GetMethodHash(this MethodInfo method)
         {
             return Cryptography.Md5Hash.HashString(method.GetMethodSignature());
         }
     }
 }
