/*
 * Returns the MD5 of the UTF-8 bytes of input as 32 lowercase hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GaldeMex
{
    public static class HashEncryption
    {
        public static string MD5Hash(string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
