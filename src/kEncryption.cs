using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Decrypt with the same key undoes Encrypt.
/// </summary>
public class kEncryption
{
    /// <summary>
    /// Given a string and a key, return the encrypted string.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string Encrypt(string value, char key)
    {
        try
        {
            char[] vals = value.ToCharArray();
            for (int i = 0; i < vals.Length; i++)
            {
                // Each UTF-16 code unit is raised by the key's code, wrapping past 0xFFFF. Decrypt
                // subtracts the same amount.
                vals[i] += key;
            }

            string encryptedString = new string(vals);
            encryptedString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(encryptedString));
            return encryptedString;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Given an ecrypted string and a key, return the decrypted string.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string Decrypt(string value, char key)
    {
        try
        {
            // Throws FormatException on non-Base64 input. VerifySave catches it and returns false.
            byte[] utf8_arr = Convert.FromBase64String(value);
            char[] vals = System.Text.Encoding.UTF8.GetString(utf8_arr, 0, utf8_arr.Length).ToCharArray();
            for (int i = 0; i < vals.Length; i++)
                vals[i] -= key;

            return new string(vals);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
