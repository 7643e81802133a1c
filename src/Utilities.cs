/*
 * Static helpers, chiefly a matched pair that turns a file into AES-encrypted Base64 chunks and
 * rebuilds it. Both chunk routines share the ENCRYPTION_KEY constant and a layout of a 16-byte IV
 * followed by CBC ciphertext, so parts from FileToPartsAsync can be rebuilt by PartsToFileAsync
 * only in their original order. Each runs on a thread-pool task and reports progress through a
 * callback whose second value is a percentage.
 */
using UnityEngine;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using System;
using System.Security;
using SFB;
using System.Linq;
using System.Net.NetworkInformation;
using Debug = UnityEngine.Debug;

public static class Utilities
{
    private const string ENCRYPTION_KEY = "UD7UzltmK0uyLPD5AmZQeXDeNkp76MOo3A85EN7hpZA=";
    /// <summary>
    /// Returns the first Ethernet interface that is up, as PhysicalAddress text of hex digits
    /// without separators; a machine with only Wi-Fi gets the fallback text.
    /// </summary>
    public static string GetMacAddress()
    {
        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet && networkInterface.OperationalStatus == OperationalStatus.Up)
            {
                PhysicalAddress physicalAddress = networkInterface.GetPhysicalAddress();

                return physicalAddress.ToString();
            }
        }

        return "No MAC Address found.";
    }
    /// <summary>
    /// Uses binary units with French labels: 1536 gives 1.5 Ko and 1048576 gives 1.0 Mo.
    /// </summary>
    public static string FormatSize(long size)
    {
        string format;
        // Checked largest first, so 1073741824 gives 1.0 Go and 512 gives 512 octets.
        if (size >= 1024 * 1024 * 1024) // GB
        {
            format = $"{(size / (1024f * 1024 * 1024)):0.0} Go";
        }
        else if (size >= 1024 * 1024) // MB
        {
            format = $"{(size / (1024f * 1024)):0.0} Mo";
        }
        else if (size >= 1024) // KB
        {
            format = $"{(size / 1024f):0.0} Ko";
        }
        else
        {
            format = $"{size} octets";
        }
        return format;
    }

    public static void BrowseFile(Action<string[]> callback)
    {
        // Single selection with no filter; the callback gets the chosen paths once the panel
        // closes.
        StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", "", false, callback);
    }

    public static async Task<List<string>> FileToPartsAsync(string filePath, Action<int?, int?, string> threadedProgressCallback, int chunkSize = 10485760)
    {
        // Runs on a thread-pool thread, so the callback is called off Unity's main thread and must
        // be non-null; a missing file surfaces as FileNotFoundException on await.
        return await Task.Run(() =>
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("The specified file does not exist.", filePath);

            // Configure AES encryption with Base64 key
            using (Aes aes = Aes.Create())
            {
                // Maps URL-safe Base64 characters to standard ones before decoding;
                // PartsToFileAsync decodes the key the same way.
                aes.Key = Convert.FromBase64String(ENCRYPTION_KEY.Replace("-", "+").Replace("_", "/"));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // A new random IV per call makes repeated encryptions of one file differ; it
                    // is stored unencrypted in front so decryption can read it back.
                    aes.GenerateIV();
                    byte[] iv = aes.IV;
                    memoryStream.Write(iv, 0, iv.Length); // Write the IV at the beginning of the stream

                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        threadedProgressCallback(null,10,null);
                        fileStream.CopyTo(cryptoStream);
                        // Writes the final PKCS7-padded block; an empty file still yields one
                        // 16-byte block, so 32 bytes and a single 44-character part.
                        cryptoStream.FlushFinalBlock();
                        threadedProgressCallback(null, 50, null);
                        // Convert encrypted content into base64 string
                        string base64String = Convert.ToBase64String(memoryStream.ToArray());

                        // A 25000000-character string with the default chunk size gives 3 chunks,
                        // reported as 67, 83 and 100 percent.
                        int totalChunks = (int)System.Math.Ceiling((double)base64String.Length / chunkSize);
                        List<string> parts = new List<string>();

                        for (int i = 0; i < base64String.Length; i += chunkSize)
                        {
                            int currentPart = (i / chunkSize) + 1;
                            Debug.Log($"Création du chunk {currentPart}/{totalChunks} ({50 + Mathf.RoundToInt(((float)currentPart / totalChunks) * 50)}%)");
                            threadedProgressCallback(null, 50 + Mathf.RoundToInt(((float)currentPart / totalChunks) * 50), null);
                            parts.Add(base64String.Substring(i, System.Math.Min(chunkSize, base64String.Length - i)));
                        }

                        return parts;
                    }
                }
            }
        });
    }

    public static async Task<bool> PartsToFileAsync(List<string> parts, string outputPath, Action<int?, int?, string> threadedProgressCallback)
    {
        // Parts are joined as given; bad Base64 or data that fails to decrypt surfaces as an
        // exception on await, so true is the only returned value.
        return await Task.Run(() =>
        {
            // Combine chunks
            string base64String = string.Join("", parts);

            byte[] encryptedData = Convert.FromBase64String(base64String);
            // Unlike FileToPartsAsync, a null callback is allowed here.
            threadedProgressCallback?.Invoke(null,50, null);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(ENCRYPTION_KEY.Replace("-", "+").Replace("_", "/"));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // Extract IV from the beginning of the encrypted data
                byte[] iv = new byte[16];
                Array.Copy(encryptedData, 0, iv, 0, iv.Length);
                aes.IV = iv;

                // Decrypt
                byte[] decryptedData = new byte[encryptedData.Length - iv.Length];
                Array.Copy(encryptedData, iv.Length, decryptedData, 0, decryptedData.Length);

                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(decryptedData, 0, decryptedData.Length);
                    cs.FlushFinalBlock();
                    byte[] output = ms.ToArray();
                    threadedProgressCallback?.Invoke(null, 100, null);
                    // Creates or overwrites outputPath with the decrypted bytes.
                    File.WriteAllBytes(outputPath, output);
                    return true;
                }
            }
        });
    }

    public static void Quit()
    {
        Application.Quit();
    }
}
