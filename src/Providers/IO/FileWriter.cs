/*
 * Static helpers that write cache files; Provider uses them to store downloaded response bytes.
 * The byte overloads open the file for asynchronous IO and differ in whether an existing file is
 * replaced: the synchronous one chooses by its flag, and the asynchronous one never replaces.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Providers.IO
{
    /// <summary>
    /// Writes cache files. Errors are logged rather than thrown, except by the text overload,
    /// which logs and rethrows them.
    /// </summary>
    public class FileWriter
    {
        /// <summary>
        /// With replace false, an existing file raises an IOException that is only logged as a
        /// warning, leaving the old file in place.
        /// </summary>
        public static void WriteFile(string filePath, byte[] data, bool replace = true)
        {
            try
            {
                using var sourceStream = new FileStream(filePath,
                    replace ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, true);
                sourceStream.Write(data, 0, data.Length);
            }
            catch (IOException ex)
            {
                Debug.LogWarning(ex);
            }
            catch (Exception e)
            {
                if (e is not TaskCanceledException)
                    Debug.LogError("Failed to write file: " + filePath + " - " + e);
            }
        }

        public static async Task WriteFileAsync(string filePath, byte[] data, CancellationToken token)
        {
            try
            {
                // CreateNew fails with an IOException if the file exists, so an entry that is
                // already cached is kept and the error is logged.
                await using var sourceStream = new FileStream(filePath,
                    FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, true);
                try
                {
                    await sourceStream.WriteAsync(data, 0, data.Length, token);
                }
                catch
                {
                    // A cancelled or failed write leaves no partial file behind.
                    await sourceStream.DisposeAsync();
                    // Disposing first closes the handle, so the delete is not blocked by the file
                    // still being open.
                    File.Delete(filePath);
                    throw;
                }
            }
            catch (IOException ex)
            {
                Debug.LogError(ex);
            }
            catch (Exception e)
            {
                if (e is not TaskCanceledException)
                    Debug.LogError("Failed to write file: " + filePath + " - " + e);
            }
        }

        public static async Task WriteFileAsync(string filePath, string data, CancellationToken token)
        {
            try
            {
                // StreamWriter overwrites any existing file. The token is checked only after the
                // whole text is written, so a cancellation throws but leaves the file complete.
                await using var outputFile = new StreamWriter(filePath);
                await outputFile.WriteAsync(data);
                token.ThrowIfCancellationRequested();
            }
            catch (IOException ex)
            {
                Debug.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                if (e is not TaskCanceledException)
                    Debug.LogError("Failed to write file: " + filePath + " - " + e);
                throw;
            }
        }
    }
}
