/*
 * Unpacks a zip archive embedded in the running assembly into a directory, and returns false
 * instead of throwing on any failure. Entries are handled in archive order: directory entries
 * become folders and file entries are copied out. Before anything is written, each destination is
 * checked to stay inside the output directory. A failure partway through leaves the files already
 * written in place.
 */
using Serilog;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Taldaro.Engage.JabraControl.AudioDriverInstaller
{
    /// <summary>
    /// Class for extracting embedded zip content to extract workspace.
    /// </summary>
    public static class EmbeddedZipExtractor
    {
        public static bool ExtractZipResource(string resourceName, string outputDirectory)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The manifest name is the assembly's simple name plus the given name; for
                // example, resource "X.zip" in assembly "App" is looked up as "App.X.zip".
                var fullResourceName = $"{assembly.GetName().Name}.{resourceName}";

                using (var resourceStream = assembly.GetManifestResourceStream(fullResourceName))
                {
                    // GetManifestResourceStream returns null for an unknown name, so this check
                    // turns that case into an exception for the catch below.
                    if (resourceStream == null)
                    {
                        throw new Exception($"Resource '{fullResourceName}' not found in the assembly.");
                    }

                    using (var zip = new ZipArchive(resourceStream, ZipArchiveMode.Read, leaveOpen: true))
                    {
                        // Normalized so that the containment check compares absolute paths in the
                        // same form as the resolved entry paths.
                        outputDirectory = Path.GetFullPath(outputDirectory);
                        Directory.CreateDirectory(outputDirectory);
                        // The trailing separator stops a sibling with the same leading text from
                        // passing. With output C:\t\abc, the path C:\t\abcd\f starts with
                        // "C:\t\abc" but not with "C:\t\abc\".
                        string outputDirectoryPrefix = outputDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                            ? outputDirectory
                            : outputDirectory + Path.DirectorySeparatorChar;

                        foreach (var entry in zip.Entries)
                        {
                            // An entry name with ".." can resolve outside the directory. For
                            // example, "../x.dll" against C:\t\abc gives C:\t\x.dll, which fails
                            // the check below and aborts the whole extraction.
                            string destinationPath = Path.GetFullPath(Path.Combine(outputDirectory, entry.FullName));

                            // Ensure that the entry does not escape the target directory
                            if (!destinationPath.StartsWith(outputDirectoryPrefix, StringComparison.OrdinalIgnoreCase)
                                && !string.Equals(destinationPath, outputDirectory, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("Entry attempts to escape the target directory.");
                            }

                            // Handles directory start with ending character '/'
                            if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
                            {
                                Directory.CreateDirectory(destinationPath);
                            }
                            else
                            {
                                // Parent dir is created implicitly, but using this would still be safer
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                // File.Create overwrites an existing file, so a later entry with
                                // the same path replaces an earlier one.
                                using (var entryStream = entry.Open())
                                using (var fileStream = File.Create(destinationPath))
                                {
                                    entryStream.CopyTo(fileStream);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to extract zip resource: {0}.", ex.Message);
                return false;
            }
        }
    }
}
