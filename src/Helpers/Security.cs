using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Cryptography;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripUpload.Databases.Models;
using TripUpload.Helpers;
using TripUpload.Models;
using TripUpload.PlatformSpecific;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;

namespace TripUpload.Helpers
{
    internal sealed class Security
    {

       #region Constructors
       Security() { }
        #endregion

       #region Methods: Decrypt
       /// <summary>
       /// Expects Base64 of a 16-byte salt, then 4 more bytes, then the ciphertext. The decryptor
       /// itself uses the IV derived from the password.
       /// </summary>
       public static string Decrypt(string strCipherText, string strPassword)
        {
            byte[] abytCipherText = Convert.FromBase64String(strCipherText);
            byte[] abytSalt = new byte[16];
            byte[] abytIV = new byte[4];
            // Example: a 52-byte input leaves 32 data bytes. An input under 20 bytes makes this
            // size negative, and the allocation throws.
            byte[] abytData = new byte[abytCipherText.Length - abytSalt.Length - abytIV.Length];

            //decompose abytCipherText into 3 parts to be processed:
            //- Salt (derives the key and the IV)
            //- IV
            //- Cipher (encrypted data)
            Array.Copy(abytCipherText, 0, abytSalt, 0, abytSalt.Length);
            Array.Copy(abytCipherText, abytSalt.Length, abytIV, 0, abytIV.Length);
            Array.Copy(abytCipherText, abytSalt.Length + abytIV.Length, abytData, 0, abytCipherText.Length - abytSalt.Length - abytIV.Length);

            byte[] abytKey;
            byte[] abytIVKey;

            //derive key and IV from password and salt using the Password Derived Key protocol (PDK)
            using (Rfc2898DeriveBytes pdk = new Rfc2898DeriveBytes(strPassword, abytSalt))
            {
                // The order of these two calls matters. GetBytes continues one derived stream, so
                // bytes 0-15 are the key and bytes 16-31 the IV. Swapping the calls changes both.
                abytKey = pdk.GetBytes(16); //128-bit AES key
                abytIVKey = pdk.GetBytes(16); //derived IV key
            }

            byte[] abytPlaintext;

            //setup cipher, initialise, then decrypt data bytes
            using (MemoryStream objMemoryStream = new MemoryStream())
            using (AesCryptoServiceProvider objAES = new AesCryptoServiceProvider())
            using (CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, objAES.CreateDecryptor(abytKey, abytIVKey), CryptoStreamMode.Write))
            {
                objCryptoStream.Write(abytData, 0, abytData.Length);
                // This decrypts the last block and strips its padding. A wrong password or damaged
                // data usually throws here.
                objCryptoStream.FlushFinalBlock();
                // Read only after the final flush, or the last block is missing.
                abytPlaintext = objMemoryStream.ToArray();
            }

            return Encoding.UTF8.GetString(abytPlaintext);
        }

        #endregion
    }
}
