 /*
  * Resolves the MethodInfo named by a lambda such as x => x.Foo(1), and from it the signature or
  * hash that RuntimeExecutor uses as a method key.
  */
 using System;
 using System.Linq.Expressions;
 using System.Reflection;
 using Serilog;

 namespace Taldaro.Engage.RuntimeExecution.Core
 {
     class MethodInfoHelper
     {
         public static MethodInfo GetMethodInfo<T>(Expression<Action<T>> expression)
         {
             try
             {
                 // Only a body that is itself a method call qualifies. Any other body throws, is
                 // logged and returns null, and the two wrappers below pass that null on.
                 MethodCallExpression callExpression = expression.Body as MethodCallExpression;
                 if(callExpression != null)
                 {
                     return callExpression.Method;
                 }
                 throw new ArgumentException("Expression is not a method", "expression");
             }
             catch (Exception e)
             {
                 Log.Error("MethodInfoHelper: Exception: {0}.", e.Message);
                 return null;
             }
         }

         public static string GetMethodSignature<T>(Expression<Action<T>> expression)
         {
             var methodInfo = GetMethodInfo(expression);
             if(methodInfo == null)
             {
                 return null;
             }
             return methodInfo.GetMethodSignature();
         }

         /// <summary>
         /// The signature text omits the declaring type, so a hash taken from an interface method
         /// equals the key RuntimeExecutor stores for the matching implementation method.
         /// </summary>
         public static string GetMethodHash<T>(Expression<Action<T>> expression)
         {
             var methodInfo = GetMethodInfo(expression);
             if(methodInfo == null)
             {
                 return null;
             }
             return methodInfo.GetMethodHash();
         }
     }
 }
