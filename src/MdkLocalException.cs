using System;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// exception for MDK
    /// </summary>
    public class MdkLocalException : Exception
    {
        /// <summary>
        /// constructure
        /// </summary>
        /// <param name="errCode">error code</param>
        /// <param name="replaceStr">text to be insetred</param>
        /// <param name="e">original exception</param>
        public MdkLocalException(ILogger logger, Exception e, String errCode, params String[] replaceStr)
            : base(null, e)
        {
            this.e = e;
            SetErrMsg(logger, errCode, replaceStr);
        }
        /// <summary>
        /// constructure
        /// </summary>
        /// <param name="errCode">error code</param>
        /// <param name="replaceStr">text to be insetred</param>
        public MdkLocalException(ILogger logger, String errCode, params String[] replaceStr)
        {
            SetErrMsg(logger, errCode, replaceStr);
        }

        /// <summary>exception error </summary>
        public const String ConfigMissing = "MA01";
        /// <summary>exception error </summary>
        public const String ConfigValueInvalid = "MA02";
        /// <summary>exception error </summary>
        public const String FileNoExist = "MA03";
        /// <summary>exception error </summary>
        public const String EncryptionError = "MA04";
        /// <summary>exception error </summary>
        public const String DecryptionError = "MA06";
        /// <summary>exception error </summary>
        public const String TypeaInternalError = "MA99";
        /// <summary>exception error </summary>
        public const String NoConfigFile = "MB01";
        /// <summary>exception error </summary>
        public const String ConfigReadError = "MB02";
        /// <summary>exception error </summary>
        public const String SocketFactoryCreationError = "MB03";
        /// <summary>exception error </summary>
        public const String TypebInternalError = "MB99";
        /// <summary>exception error </summary>
        public const String ProxyConnectError = "MF01";
        /// <summary>exception error </summary>
        public const String GwConnectError = "MF02";
        /// <summary>exception error </summary>
        public const String ServerTimeOut = "MF03";
        /// <summary>exception error </summary>
        public const String SocketIoError = "MF04";
        /// <summary>exception error </summary>
        public const String InternalServerError = "MF05";
        /// <summary>exception error </summary>
        public const String BadGw = "MF06";
        /// <summary>exception error </summary>
        public const String ServiceUnavailable = "MF07";
        /// <summary>exception error </summary>
        public const String TypefInternalError = "MF99";

        /// <summary>error code</summary>
        private String _errCode;
        /// <summary>error message</summary>
        private String _errMsg;
        /// <summary>original exception</summary>
        private Exception e;

        /// <summary>
        /// set error code and message
        /// </summary>
        /// <param name="errCode">error code</param>
        /// <param name="replaceStr">text to be insetred</param>
        private void SetErrMsg(ILogger log, String errCode, String[] replaceStr)
        {
            _errCode = errCode;
            _errMsg = MdkErrorMessages.GetValue(errCode, replaceStr);
            // Codes absent from the catalogue still produce a non-null message.
            if (Util.IsNull(_errMsg))
            {
                _errMsg = "想定外のエラーが発生しました。";
            }
            // The logger is required; a null logger fails here while the exception is being
            // created.
            if (e == null)
                log.LogError(_errMsg);
            else
                log.LogError(e, _errMsg);
        }

        /// <summary>error message, also read by callers of the standard Exception members</summary>
        public override String Message
        {
            get { return _errMsg; }
        }

        /// <summary>
        /// get error code
        /// </summary>
        /// <returns>error code</returns>
        public String GetErrCode()
        {
            return _errCode;
        }

        /// <summary>
        /// Checks whether the passed errCode matches the errCode of this Exception.
        /// </summary>
        /// <param name="errCode">target errCode</param>
        /// <returns>
        /// True if target errCode matches the errCode of exception.
        /// </returns>
        public Boolean Equals(String errCode)
        {
            if (Util.IsNull(_errCode))
            {
                if (Util.IsNull(errCode))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return _errCode.Equals(errCode);
            }
        }

        /// <summary>
        /// get error message
        /// </summary>
        /// <returns>error message</returns>
        public String GetErrMsg()
        {
            return _errMsg;
        }
    }
}
