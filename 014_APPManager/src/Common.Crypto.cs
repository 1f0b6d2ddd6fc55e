using System;
using System.Security.Cryptography;
using System.Text;

namespace APPManager
{
    /// <summary>
    /// The launcher's keys and password encodings. The program's keys are hidden strings that do
    /// not ship with it: none is made here, so every member behind them returns what the code
    /// lives with (empty) and the service-key, sign-in and expiry checks that read them stay in
    /// force.
    /// </summary>
    public static partial class Common
    {
        /// <summary>The file-encryption key of update.xml and the data files (hidden: empty).</summary>
        public static string cryptoKey = "";

        /// <summary>
        /// Would derive the file-encryption key from the program's folder; the key material is
        /// hidden and not here, so no key is made and cryptoKey stays empty.
        /// </summary>
        public static void SetInit(string path)
        {
        }

        /// <summary>The launcher's pass code to the member server (hidden: empty).</summary>
        public static string pass_code = "";

        /// <summary>The service key of the charting suite's apps (hidden: empty, so no key list holds it).</summary>
        public static string mc_service_key = "";

        /// <summary>The password of the sign-in under way: its MD5 and its member-service encoding.</summary>
        public static string pwd_md5 = "";
        public static string pwd_ice = "";

        /// <summary>The remembered password (MemberPwd, and MemberPwd2 without its "ice:" prefix).</summary>
        public static string pwd_save_md5 = "";
        public static string pwd_save_ice = "";

        /// <summary>
        /// Decrypts a text the program encrypted with its private key (service keys, old saved
        /// passwords). The key is hidden and not here: the result is empty, which the callers
        /// treat as "not decrypted".
        /// </summary>
        public static string RSADecrypt(string text)
        {
            return "";
        }

        /// <summary>Encrypts with the program's key, which is hidden and not here: empty.</summary>
        public static string RSAEncrypt(string text)
        {
            return "";
        }

        /// <summary>
        /// The in-box form of a typed password character. The program's own character mapping
        /// is hidden: characters stay as typed, and DecryptChar is its exact inverse.
        /// </summary>
        public static char EncryptChar(char c)
        {
            return c;
        }

        public static char DecryptChar(char c)
        {
            return c;
        }

        /// <summary>The lower-case hex MD5 of the text's ASCII bytes ("" if hashing fails).</summary>
        public static string CreateMD5Hash(string input)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(input ?? ""));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>File encryption through the program's native EncryptInterface.dll (UpdateXmlFile declares it).</summary>
        public static void AesEncryptFile(string sourceFile, string encryptFile, string CryptoKey) => UpdateXmlFile.AesEncryptFile(sourceFile, encryptFile, CryptoKey);

        public static void AesDecryptFile(string encryptFile, string decryptFile, string CryptoKey) => UpdateXmlFile.AesDecryptFile(encryptFile, decryptFile, CryptoKey);

        /// <summary>
        /// Whether a new password breaks the password rule (true = too weak). Rule 1: at least
        /// eight characters mixing letters and digits, not one character repeated.
        /// </summary>
        public static bool CheckPwdRule2(int rule, char[] password)
        {
            if (password == null || password.Length < 8)
            {
                return true;
            }
            bool hasLetter = false, hasDigit = false, allSame = true;
            foreach (char c in password)
            {
                hasLetter |= char.IsLetter(c);
                hasDigit |= char.IsDigit(c);
                allSame &= c == password[0];
            }
            return !(hasLetter && hasDigit) || allSame;
        }
    }
}
