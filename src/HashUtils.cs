/*
 * Provides one shared instance that hashes text with SHA-256 into 64 lowercase hex characters, the
 * same format AuthHashUtil builds.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace jp.norvazo.tercerog.mdk
{
    public sealed class HashUtils
    {
        //====================
        //  Singleton Pattern
        //--------------------
        private static HashUtils _instance;
        private static readonly object SyncRoot = new Object();
        
        private HashUtils()
        {
        }

        public static HashUtils GetInstance
        {
            get
            {
                // The instance is created on first access; the second null check inside the lock
                // stops two racing callers from each constructing one.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new HashUtils();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Parts are joined with no separator, so ("ab","c") and ("a","bc") give the same digest. A
        /// null or empty array gives an empty string.
        /// </summary>
        public string GetDigest(params string[] datas)
        {
            if (datas == null || datas.Length == 0)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            foreach(var data in datas)
            {
                stringBuilder.Append(data);
            }

            return GetDigest(stringBuilder.ToString());
        }

        public string GetDigest(string data)
        {
            if (Util.IsNull(data))
            {
                return string.Empty;
            }
            else
            {
                using (var hasher = SHA256.Create())
                {
                    var result = BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(data)));
                    // BitConverter yields uppercase pairs joined by dashes such as "AB-0F";
                    // lowercasing and stripping the dashes gives "ab0f".
                    return result.ToLower().Replace("-","");
                }
            }
        }
    }
}
