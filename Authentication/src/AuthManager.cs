using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using LogWrapper;
using CryptoUtilities;
using utilities;

namespace Authentication
{
    /// <summary>
    ///  The class contains all the methods used to Create and Check Password blocks used in SOS.
    /// </summary>
    public sealed class AuthManager : Singleton<AuthManager>
    {
        #region Private Member Methods.

        //The PBKDF2SALT is fixed and is same for all computers.It used as the salt in the PBKDF2GenerateHashValue .
        private static readonly string PBKDF2SALT = "<PBKDF2_SALT_PLACEHOLDER>";
        private static readonly string HASHSALT = "<HASH_SALT_PLACEHOLDER>";
        private static readonly int InterationNumber = 20000; // We can increase the time it takes to execute the algorithm.
        private static readonly int AES256KeySize = 256; //size in bits
        private static readonly int AES256BlockSize = 128; // size in bits
        private static readonly int RandomNumberByteSize = 16;
        private static readonly int RandomNumberLength = 32;
        private static readonly string ENTROPY = "<ENTROPY_PLACEHOLDER>";
        /// <summary>
        /// Creates the Password blob.
        /// </summary>
        /// <returns>Returns a byte array that contains the Password blob.</returns>
        private byte[] CreatePasswordBlob()
        {
            // First Create the password guess by concatenating the nonce
            // with its hash.
            byte[] nonce = new byte[RandomNumberLength];
            // Create a nonce using RNGCryptoServiceProvider class a more secure version of Random class.
            try
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(nonce);
                }
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("RNGCryptoServiceProvider Error:" + ex.Message);
            }
           
            // Create the password guess.

            byte[] hashedValue = CryptoUtils.GenerateSHA256Hash(nonce);
            byte[] passwordGuess = new byte[nonce.Length + hashedValue.Length];
            Array.Copy(nonce, passwordGuess, nonce.Length);
            Array.Copy(hashedValue, 0, passwordGuess, RandomNumberLength, hashedValue.Length);

            return passwordGuess;
        }
        /// <summary>
        /// Removes the domain part from the user name.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        private string RemoveDomain(string username)
        {
            int slashPos = username.IndexOf("\\");
            if (slashPos != -1)
            {
                username = username.Substring(slashPos + 1);
            }
            return username;
        }
        #endregion Private Member Methods.

        #region Public Member Methods

        public const string PasswordFromRS3 = "_TBAL_{68EDDCF5-0AEB-4C28-A770-AF5302ECA3C9}";
        /// <summary>
        /// This function removes the protection that was applied to the data for the current user.
        /// </summary>
        /// <param name="bufData">Data to unprotect</param>
        ///<returns></returns>        
        public static byte[] UnProtectData(byte[] bufData)
        {
            byte[] bufEntropy = Encoding.ASCII.GetBytes(ENTROPY);
            return ProtectedData.Unprotect(bufData, bufEntropy, DataProtectionScope.CurrentUser);
        }
        /// <summary>
        /// We want to create a SOS Authentication Password blob. Simple step that involve is
        /// 1. Device Authentication step to create the keyvalue.
        /// 2. Call AES encryption function to encrypt.
        /// 3. Create a SOS password by building IV + Encrypted Text. Ths Password is stored
        ///    in Transport Server for that device.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="saltedPasswordHash"></param>
        /// <returns></returns>
        public string GenerateSOSCredential(string username, string saltedPasswordHash)
        {
            byte[] encryptedBytes = null;
            byte[] randomIV = null;

            try
            {
                // Using PBKDF2 derive key value that will be used for encryption.
                byte[] key = CryptographyUtils.PBKDF2GenerateHashValue(SystemInfo.GetPlatformID() + SystemInfo.GetServiceTag() + RemoveDomain(username) + saltedPasswordHash, Encoding.Unicode.GetBytes(PBKDF2SALT),
                    AuthManager.InterationNumber, AES256KeySize / 8);
                randomIV = CryptographyUtils.GenerateRandomSalt(AES256BlockSize / 8);
                encryptedBytes = CryptographyUtils.AES256_Encrypt(CreatePasswordBlob(), key, randomIV);

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.GenerateSOSCredential " + ex);
            }
            if (encryptedBytes == null || randomIV == null)
            {
                // This should not occur.
                return string.Empty;
            }

            // Creating the password.

            byte[] password = new byte[encryptedBytes.Length + randomIV.Length];
            Array.Copy(randomIV, 0, password, 0, randomIV.Length);
            Array.Copy(encryptedBytes, 0, password, randomIV.Length, encryptedBytes.Length);

            // Returning the base64 encoding of the password.
            return Convert.ToBase64String(password);

        }

        public string CreateSaltedPasswordHash(string password)
        {
            // for lagacy reason, use Unicode would make sos client cannot auth password.
            return CryptoUtils.GenerateSHA256HashToHexString(Encoding.UTF8.GetBytes(password + AuthManager.HASHSALT));
        }

        /// <summary>
        /// Check if the Password Blob provided by Client matches password in Transport Server.
        /// If matched Password is correct.
        /// </summary>
        /// <param name="usernameInMailbox"></param>
        /// <param name="passwordInMailbox"></param>
        /// <param name="passwordInput"></param>
        /// <returns></returns>
        public bool CheckUserCredential(string usernameInMailbox, string passwordInMailbox, string passwordInput)
        {
            string saltedPasswordHash = string.Empty;
            try
            {
                saltedPasswordHash = CreateSaltedPasswordHash(passwordInput);
                return CheckUserPasswordHash(usernameInMailbox, passwordInMailbox, saltedPasswordHash);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.CheckUserCredential : " + ex);
                return false;
            }
        }

        public bool CheckUserPasswordHash(string usernameInMailbox, string passwordInMailbox, string saltedPasswordHash)
        {
            byte[] bPasswordInMailbox = null;
            try
            {
                byte[] key = CryptographyUtils.PBKDF2GenerateHashValue(SystemInfo.GetPlatformID() + SystemInfo.GetServiceTag() + RemoveDomain(usernameInMailbox) + saltedPasswordHash,
                Encoding.Unicode.GetBytes(PBKDF2SALT), AuthManager.InterationNumber, AES256KeySize / 8);

                byte[] encPasswordInMailbox = Convert.FromBase64String(passwordInMailbox);
                if (encPasswordInMailbox != null)
                {
                    // First extract the IV.
                    byte[] theIV = new byte[AES256BlockSize / 8];
                    Array.Copy(encPasswordInMailbox, 0, theIV, 0, theIV.Length);
                    // Extract the actual secured blob.
                    byte[] blobInMailbox = new byte[encPasswordInMailbox.Length - theIV.Length];
                    Array.Copy(encPasswordInMailbox, theIV.Length, blobInMailbox, 0, blobInMailbox.Length);
                    // Decrypt the blobInMailbox, To get the passwordGuess, by doing PBKDF2 on the input password and obtaining
                    // the secret key value.
                    bPasswordInMailbox = CryptographyUtils.AES256_Decrypt(blobInMailbox, key, theIV);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.CheckUserPasswordHash : " + ex);
                return false;
            }
             
            
            // Now bPasswordInMailbox contains a decrypted password guess. Using the ConstantTimeComparison to check if the
            // guess matches the actual password.

            if (ConstantTimeComparison(bPasswordInMailbox))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The function checks the password guess passed in by comparing the hash of its nonce
        /// with the hash stored in the guess.
        /// </summary>
        /// <param name="passwordGuess"></param>
        /// <returns></returns>
        private static bool ConstantTimeComparison(byte[] passwordGuess)
        {
            // The guess is empty 
            if (passwordGuess == null)
            {
                LogWrapper.Logger.Warn("ConstantTimeComparison return false, passwordGuess is null");
                return false;
            }

            // Extract out the nonce which was used to hash the passwordGuess. The nonce is the first 32 bytes
            // of the passwordBlob. Take its hash, and compare that with the hash in the PasswordBlob.
            byte[] bNonce = new byte[RandomNumberLength];
            Array.Copy(passwordGuess, 0, bNonce, 0, bNonce.Length);

            // Take has of the nonce found in the blob in the mailbox.
            byte[] theGenHash = CryptoUtils.GenerateSHA256Hash(bNonce);
            byte[] theBlobHash = new byte[passwordGuess.Length - RandomNumberLength];
            Array.Copy(passwordGuess, bNonce.Length, theBlobHash, 0, theBlobHash.Length);

            bool fIsPasswordCorrect = Convert.ToBase64String(theGenHash).Equals(Convert.ToBase64String(theBlobHash));
            LogWrapper.Logger.Debug("ConstantTimeComparison return " + fIsPasswordCorrect.ToString());
            return fIsPasswordCorrect;

        }
        private readonly static Random random = new Random();
        #endregion Public Member Methods
    }
}
