using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// MDK Error Messages
    /// </summary>
    internal static class MdkErrorMessages
    {
        /// <summary>
        /// Error Message Table
        /// </summary>
        private static readonly Dictionary<string, string> MessageTable;
        
        /// <summary>
        /// Error Messages File Name
        /// </summary>
        private const string IniMessages = "errormessage.ini";

        /// <summary>
        /// Load Error Messages File On Initial Load
        /// </summary>
        static MdkErrorMessages()
        {
            // Runs once per process; if loading fails, the type stays unusable and every later use
            // raises TypeInitializationException.
            MessageTable = new Dictionary<string, string>();
            var type = typeof(MdkErrorMessages);
            var assembly = type.GetTypeInfo().Assembly;
            // The resource name is the namespace plus the file name, so the file must be embedded
            // under this namespace.
            var sb = new StringBuilder(type.Namespace).Append(".").Append(IniMessages);
            using(var sr = assembly.GetManifestResourceStream(sb.ToString()))
            {
                try
                {
                    if (Util.IsNull(sr))
                    {
                        // A missing resource is turned into the same failure as a read error by
                        // the catch below.
                        throw new Exception();
                    }

                    using (var reader = new System.IO.StreamReader(sr))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();

                            //====================
                            //  COMMENT MARK
                            if (line.StartsWith(";")) continue;
                            if (line.StartsWith("[")) continue;

                            //====================
                            //  BLANK
                            if (line.Length < 1) continue;
                            if (line.StartsWith("#")) continue;

                            // Everything after the first '=' is the value; a line with no '=' or a
                            // repeated key throws and aborts the whole load.
                            var split = line.Split(new[] {'='}, 2);
                            MessageTable.Add(split[0].Trim(), split[1].Trim());
                        }
                    }
                }
                catch 
                {
                    // Every load failure, including a bad line, is reported with this one message
                    // and the cause is discarded.
                    throw new Exception("errormessage.ini file does not exist");
                }

            }
        }

        /// <summary>
        /// get value from message catalog
        /// </summary>
        /// <param name="messageCode">message code</param>
        /// <param name="replaceStr">replace strings</param>
        /// <returns>message (if value not found from message catalog then return null)</returns>
        public static string GetValue(string messageCode, string[] replaceStr)
        {
            // An unknown code leaves rt null; placeholders are filled only for a found message.
            string rt;
            MessageTable.TryGetValue(messageCode, out rt);
            if (!Util.IsNull(rt))
            {
                rt = Util.Replace(rt, replaceStr);
            }
            return rt;
        }

    }
}
