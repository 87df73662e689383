using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps values in PlayerPrefs encrypted with AES, so the saved prefs hold no plain value.
/// </summary>
public static class PlayerPrefsEncrypted
{
    // AES-128 key of the save data
    private static readonly byte[] key = Encoding.UTF8.GetBytes("vS7kQ2pLx9TmR4wZ");

    /// <summary>
    /// Encrypts the value and saves it under the key
    /// </summary>
    /// <param name="prefKey">Prefs key</param>
    /// <param name="value">Plain value</param>
    public static void SetEncryptedValue(string prefKey, string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
            // The random IV is stored in front of the cipher text
            byte[] saved = new byte[aes.IV.Length + data.Length];
            aes.IV.CopyTo(saved, 0);
            data.CopyTo(saved, aes.IV.Length);
            PlayerPrefs.SetString(prefKey, Convert.ToBase64String(saved));
        }
    }

    /// <summary>
    /// Decrypted value of the key
    /// </summary>
    /// <param name="prefKey">Prefs key</param>
    /// <returns>Returns the value, or "" when the key is missing</returns>
    public static string GetDecryptedValue(string prefKey)
    {
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return string.Empty;
        }
        byte[] saved = Convert.FromBase64String(PlayerPrefs.GetString(prefKey));
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            // The IV is one AES block long
            int ivLength = aes.BlockSize / 8;
            return Encoding.UTF8.GetString(aes.DecryptCbc(saved.AsSpan(ivLength), saved.AsSpan(0, ivLength)));
        }
    }

    /// <summary>
    /// Decrypted value of the key as a number
    /// </summary>
    /// <param name="prefKey">Prefs key</param>
    /// <returns>Returns the value, or 0 when the key is missing</returns>
    public static int GetDecryptedInt(string prefKey)
    {
        string value = GetDecryptedValue(prefKey);
        return value.Length > 0 ? int.Parse(value) : 0;
    }
}
