/*
 * Turns a password into Base64 text with AES and back again, using a fixed 32-byte key and a
 * 16-byte IV. Because both methods use the same key material, each can reverse what the other
 * produced. Each call creates a fresh Aes instance with its default mode and padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Pruefsystem.Global
{
    /// <summary>
    /// Verschlüsselt das Schichtführer-Passwort für config.shsw (Zeile 9): AES mit festem
    /// Schlüssel-Bytearray, Ergebnis als Base64. DecryptWithByteArray liest, was
    /// EncryptWithByteArray geschrieben hat.
    /// </summary>
    public class PasswordEncoder
    {
        static readonly byte[] schluessel = Encoding.ASCII.GetBytes("Pruefsystem-IOLink-Schluessel-32");
        static readonly byte[] iv = Encoding.ASCII.GetBytes("Pruefsystem-IV16");

        public string EncryptWithByteArray(string klartext)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(schluessel, iv))
            {
                byte[] daten = Encoding.UTF8.GetBytes(klartext);
                return Convert.ToBase64String(enc.TransformFinalBlock(daten, 0, daten.Length));
            }
        }

        public string DecryptWithByteArray(string verschluesselt)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(schluessel, iv))
            {
                // Input that is not valid Base64 throws FormatException here. Data that does not
                // decrypt with this key throws a CryptographicException in TransformFinalBlock.
                byte[] daten = Convert.FromBase64String(verschluesselt);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(daten, 0, daten.Length));
            }
        }
    }
}
