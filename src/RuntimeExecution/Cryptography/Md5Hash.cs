 /*
  * Hashes text with MD5 and returns the 16-byte digest as 32 uppercase hex characters. Any
  * exception, including the one raised by a null input, is logged and gives null.
  */
 using System;
 using System.Linq;
 using System.Text;
 using System.Security.Cryptography;
 using Serilog;


 namespace Taldaro.Engage.RuntimeExecution.Cryptography
 {
     class Md5Hash
     {
         public static string HashString(string input)
         {
             try
             {
                 using (MD5 md5Hash = MD5.Create())
                 {
                     // ASCII encoding maps every non-ASCII character to '?', so inputs that differ
                     // only in such characters hash alike.
                     byte[] inputByte = Encoding.ASCII.GetBytes(input);
                     byte[] hash = md5Hash.ComputeHash(inputByte);

                     // convert to string
                     StringBuilder sBuilder = new StringBuilder();
                     for (int i=0;i<hash.Length;i++)
                     {
                         sBuilder.Append(hash[i].ToString("X2"));
                     }
                     return sBuilder.ToString();
                 }
             }
             catch (Exception e)
             {
                 Log.Error("MD5 Hash String: Exception: {0}.", e.Message);
                 return null;
             }
         }
     }
 }
