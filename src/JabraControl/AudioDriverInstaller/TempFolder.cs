/*
 * Creates a randomly named directory under the user's temp path when constructed and deletes it,
 * with its contents, when disposed. A creation failure leaves TempPath empty instead of throwing,
 * so callers must check it.
 */
using System;
using System.IO;
using Serilog;

namespace Taldaro.Engage.JabraControl.AudioDriverInstaller
{
    public class TempFolder : IDisposable
    {
        public string TempPath { get; } = string.Empty;
        private bool _disposed;

        public TempFolder()
        {
            try
            {
                TempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(TempPath);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create temp folder: {0}.", ex.Message);
                TempPath = string.Empty;
            }
        }

        public void Dispose()
        {
            // _disposed makes repeated Dispose calls do nothing. A failed delete is only logged
            // and the flag is still set, so the delete is not retried.
            if (!_disposed)
            {
                if (Directory.Exists(TempPath))
                {
                    try
                    {
                        Directory.Delete(TempPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to dispose temp folder: {0}.", ex.Message);
                    }
                }
                _disposed = true;
            }
        }
    }
}
