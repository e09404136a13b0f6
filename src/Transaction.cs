/*
 * Runs one payment-gateway request from start to finish. Each Execute overload builds the send URL
 * from the request DTO's ServiceType and ServiceCommand and the merchant settings, then checks the
 * URL and the settings. It serializes the DTO to JSON, logs a masked copy, wraps the JSON with
 * version, dummy flag, merchant CC-ID and an auth hash, sends it through Connection, and fills a
 * response DTO through ContentHandler. The overloads differ in two ways: whether the send is
 * awaited with an HttpClient, and whether the response type comes from the generic parameter or
 * from the request type's name loaded by reflection. Failures caught on the way become a response
 * DTO with Mstatus "failure", a status code and a message, instead of being thrown. The only state
 * is the logger and MerchantConfig given to the constructor, and every request reads them.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// <para>決済処理リクエスト実行クラス.</para>
    /// </summary>
    /// <remarks>
    /// 決済処理リクエスト実行クラスのヘルパークラスです。
    /// </remarks>
    public class Transaction
    {

        /// <summary>
        /// SLASH and HYPHEN join the URL segments in CreateSendUrl. SLASH separates path segments,
        /// and HYPHEN joins the dummy prefix and the search suffix onto the payment segment.
        /// </summary>
        public static string SLASH = "/";
        public static string METHOD_NAME_GET_SERVICE_TYPE = "ServiceType";
        public static string METHOD_NAME_GET_SERVICE_COMMAND = "ServiceCommand";
        public static string METHOD_NAME_GET_SERVICE_OPTION_TYPE = "ServiceOptionType";
        public static string HYPHEN = "-";
        /// <summary>
        /// A request takes the search-server path only when its ServiceCommand equals "Search"
        /// exactly. The match is case-sensitive.
        /// </summary>
        public static string SERVICE_COMMAND_SEARCH = "Search";
        public static string SEARCH_SERVER = "search";
        public static string SEARCH_STRICT_SERVER = "byid";
        public static string DUMMY_SERVER = "test";

        /// <summary>ロガー</summary>
        private readonly ILogger _logger;

        /// <summary>加盟店設定情報</summary>
        private readonly MerchantConfig _merchantConfig;

        /// <summary>
        /// <para>決済処理リクエスト実行クラスのコンストラクタ.</para>
        /// </summary>
        /// <param name="logger">ロガー</param>
        /// <param name="merchantConfig">加盟店でセットするMDKの各種基本情報</param>
        public Transaction(ILogger logger, MerchantConfig merchantConfig)
        {

            // Neither argument is checked here. A null MerchantConfig fails inside Execute's try
            // and comes back as a failure response. A null logger makes Execute throw, because its
            // catch blocks log as well.
            _logger = logger;
            _merchantConfig = merchantConfig;
        }

        /// <summary>
        /// <para>決済処理リクエスト実行.</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <param name="httpClient">HttpClient</param>
        /// <returns>レスポンスDTO</returns>
        /// <remarks>
        /// 決済処理リクエストの実行を行います。<br/>
        /// 処理結果ステータスによらず本メソッドの戻り値となる決済結果に関わるデータを格納したレスポンスDTOが取得できます。<br/>
        /// レスポンスDTOを基に結果参照処理を行ってください。<br/>
        /// </remarks>
        public async Task<T> Execute<T>(IRequestDto requestDto, HttpClient httpClient) where T : IResponseDto, new()
        {

            // There are two exits: the outer MdkLocalException catch returns that exception's code
            // and message, and the general catch returns code MA99 with the exception's message.
            try
            {
                _logger.LogDebug("Transaction.execute() start");

                // For the generic overloads, the response type is whatever T the caller names,
                // with no check that it belongs to the request type.
                T responseDto = GetResponseInstance<T>();
                if (Util.IsNull(responseDto))
                {
                    // レスポンスクラスが見つからない場合、システムエラー例外を発生させる
                    throw new Exception(new StringBuilder("Not found response dto class. [").Append(GetResponseDtoName(requestDto)).Append("]").ToString());
                }

                //リクエスト送信先URL取得
                string vSendUrl;
                // This inner try keeps URL errors apart. An MdkLocalException from CheckServerUrl
                // becomes a failure response at once. Any other exception is rewrapped as MA99 and
                // handled by the outer catch, for example an InvalidCastException when a "Search"
                // command comes from a DTO that is not an ISearchRequestDto.
                try
                {
                    vSendUrl = CreateSendUrl(requestDto);

                    //リクエスト送信先URLパターンのチェック
                    _merchantConfig.CheckServerUrl(vSendUrl);
                }
                catch (MdkLocalException ex)
                {
                    try
                    {
                        // Building the error response can itself fail. If it does, the failure is
                        // rewrapped as MA99 so that the outer catch gets one more try.
                        return GetErrorResponse<T>(ex.GetErrCode(), ex.GetErrMsg());
                    }
                    catch (Exception ex2)
                    {
                        throw new MdkLocalException(_logger, ex2, "MA99", null);
                    }
                }
                catch (Exception ex)
                {
                    throw new MdkLocalException(_logger, ex, "MA99", "send url does not create.");
                }

                // This runs after the URL check, so an invalid URL is reported before a missing
                // CC-ID or secret key.
                _merchantConfig.CheckMerchantConfig(); //CC-ID, secretKeyの入力チェック

                _logger.LogInformation("=========== connect url      ==> " + vSendUrl);

                string sUserAgent = _merchantConfig.GetUserAgent();
                _logger.LogInformation("=========== user agent       ==> " + sUserAgent);

                //通信エラー時の確認
                if (MerchantConfig.MdkErrorReturn == _merchantConfig.GetValue("MDK_ERROR_MODE"))
                {
                    // When MDK_ERROR_MODE matches MerchantConfig.MdkErrorReturn, the request fails
                    // with MA99 before anything is serialized or sent. This lets the error path
                    // run without any network traffic.
                    throw new MdkLocalException(_logger, "MA99", "");
                }

                //リクエストJSONを文字列化
                string sRequestJson = JsonConvert.SerializeObject(requestDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });

                //マスク対象項目のマスキング
                string sMaskedLog = MdkUtil.MaskJson(sRequestJson, _merchantConfig.MaskedItems);
                // The masked text is stored on the DTO only after serialization, so it is not part
                // of the JSON being sent. The unmasked sRequestJson is what gets wrapped and sent.
                requestDto.MaskedLog = sMaskedLog;

                _logger.LogDebug("========== request mct data ==> " + sMaskedLog);

                // This turns the DTO JSON into the signed envelope of params and authHash that is
                // actually posted.
                string sParams = AppendConnectParam(sRequestJson);

                Connection connection = new Connection(_logger, _merchantConfig);
                // The call is awaited with the caller's HttpClient. The raw response JSON goes
                // straight to ContentHandler.
                string sResponseJson = await connection.Execute(vSendUrl, sParams, httpClient);
                ContentHandler contentHandler = new ContentHandler(_merchantConfig);
                // The variable is reassigned to the instance that SetResponseProperties returns,
                // and that instance is what the caller receives.
                responseDto = contentHandler.SetResponseProperties<T>(sResponseJson, responseDto);

                // DeleteReturn strips line breaks so the whole response DTO logs on one line.
                _logger.LogInformation("=========== response json    ==> " + Util.DeleteReturn(responseDto.ToString()));

                _logger.LogDebug("Transaction.execute() end");
                return responseDto;

            }
            catch (MdkLocalException ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                // This is where MdkLocalExceptions end up, whether thrown here or rewrapped from
                // the URL step: at the MDK_ERROR_MODE check, in CheckMerchantConfig, or from
                // deeper calls. A four-character code such as MA99 comes back padded to sixteen
                // characters.
                return GetErrorResponse<T>(ex.GetErrCode(), ex.GetErrMsg());
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                //unexpected errorの場合はMA99のMdkLocalExceptionをスローする
                T responseDto = GetErrorResponse<T>("MA99", ex.Message);
                new MdkLocalException(_logger, ex, "MA99", null);
                // Unexpected exceptions still produce a normal failure DTO for the caller, whose
                // MerrMsg carries the original exception's message.
                return responseDto;
            }
        }

        /// <summary>
        /// <para>決済処理リクエスト実行.</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <returns>レスポンスDTO</returns>
        /// <remarks>
        /// 決済処理リクエストの実行を行います。<br/>
        /// 処理結果ステータスによらず本メソッドの戻り値となる決済結果に関わるデータを格納したレスポンスDTOが取得できます。<br/>
        /// レスポンスDTOを基に結果参照処理を行ってください。<br/>
        /// </remarks>
        public T Execute<T>(IRequestDto requestDto) where T : IResponseDto, new()
        {

            // This is the same sequence as the HttpClient overload of the generic Execute. The
            // only difference is that the send blocks instead of being awaited.
            try
            {
                _logger.LogDebug("Transaction.execute() start");

                T responseDto = GetResponseInstance<T>();
                if (Util.IsNull(responseDto))
                {
                    // レスポンスクラスが見つからない場合、システムエラー例外を発生させる
                    throw new Exception(new StringBuilder("Not found response dto class. [").Append(GetResponseDtoName(requestDto)).Append("]").ToString());
                }

                //リクエスト送信先URL取得
                string vSendUrl;
                try
                {
                    vSendUrl = CreateSendUrl(requestDto);

                    //リクエスト送信先URLパターンのチェック
                    _merchantConfig.CheckServerUrl(vSendUrl);
                }
                catch (MdkLocalException ex)
                {
                    try
                    {
                        return GetErrorResponse<T>(ex.GetErrCode(), ex.GetErrMsg());
                    }
                    catch (Exception ex2)
                    {
                        throw new MdkLocalException(_logger, ex2, "MA99", null);
                    }
                }
                catch (Exception ex)
                {
                    throw new MdkLocalException(_logger, ex, "MA99", "send url does not create.");
                }

                // Merchant settings are checked only after the URL has been built and checked,
                // just as in the async overload.
                _merchantConfig.CheckMerchantConfig(); //CC-ID, secretKeyの入力チェック

                _logger.LogInformation("=========== connect url      ==> " + vSendUrl);

                string sUserAgent = _merchantConfig.GetUserAgent();
                _logger.LogInformation("=========== user agent       ==> " + sUserAgent);

                //通信エラー時の確認
                if (MerchantConfig.MdkErrorReturn == _merchantConfig.GetValue("MDK_ERROR_MODE"))
                {
                    throw new MdkLocalException(_logger, "MA99", "");
                }

                //リクエストJSONを文字列化
                string sRequestJson = JsonConvert.SerializeObject(requestDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });

                //マスク対象項目のマスキング
                string sMaskedLog = MdkUtil.MaskJson(sRequestJson, _merchantConfig.MaskedItems);
                requestDto.MaskedLog = sMaskedLog;

                _logger.LogDebug("========== request mct data ==> " + sMaskedLog);

                string sParams = AppendConnectParam(sRequestJson);

                Connection connection = new Connection(_logger, _merchantConfig);

                // Connection.Execute without an HttpClient is the blocking variant. Everything
                // around it matches the awaited path.
                string sResponseJson = connection.Execute(vSendUrl, sParams);
                ContentHandler contentHandler = new ContentHandler(_merchantConfig);
                responseDto = contentHandler.SetResponseProperties<T>(sResponseJson, responseDto);

                _logger.LogInformation("=========== response json    ==> " + Util.DeleteReturn(responseDto.ToString()));

                _logger.LogDebug("Transaction.execute() end");
                return responseDto;

            }
            catch (MdkLocalException ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                // A known MdkLocalException returns a DTO of type T with Mstatus "failure".
                return GetErrorResponse<T>(ex.GetErrCode(), ex.GetErrMsg());
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                //unexpected errorの場合はMA99のMdkLocalExceptionをスローする
                T responseDto = GetErrorResponse<T>("MA99", ex.Message);
                new MdkLocalException(_logger, ex, "MA99", null);
                return responseDto;
            }
        }

        /// <summary>
        /// <para>決済処理リクエスト実行.</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <param name="httpClient">HttpClient</param>
        /// <returns>レスポンスDTO</returns>
        /// <remarks>
        /// 決済処理リクエストの実行を行います。<br/>
        /// 処理結果ステータスによらず本メソッドの戻り値となる決済結果に関わるデータを格納したレスポンスDTOが取得できます。<br/>
        /// レスポンスDTOを基に結果参照処理を行ってください。<br/>
        /// </remarks>
        public async Task<object> Execute(IRequestDto requestDto, HttpClient httpClient)
        {

            try
            {
                _logger.LogDebug("Transaction.execute() start");

                // The response type is found by reflection from the request type's name. If no
                // matching class can be created, this returns null, and the exception thrown just
                // below reaches the general catch. There GetErrorResponse fails the same way, so
                // the caller receives null instead of a DTO.
                object responseDto = GetResponseInstance(requestDto);
                if (Util.IsNull(responseDto))
                {
                    // レスポンスクラスが見つからない場合、システムエラー例外を発生させる
                    throw new Exception(new StringBuilder("Not found response dto class. [").Append(GetResponseDtoName(requestDto)).Append("]").ToString());
                }

                //リクエスト送信先URL取得
                string vSendUrl;
                try
                {
                    // URL building is the same as in the generic overloads. Only the error
                    // response is built by reflection here.
                    vSendUrl = CreateSendUrl(requestDto);

                    //リクエスト送信先URLパターンのチェック
                    _merchantConfig.CheckServerUrl(vSendUrl);
                }
                catch (MdkLocalException ex)
                {
                    try
                    {
                        return GetErrorResponse(requestDto, ex.GetErrCode(), ex.GetErrMsg());
                    }
                    catch (Exception ex2)
                    {
                        throw new MdkLocalException(_logger, ex2, "MA99", null);
                    }
                }
                catch (Exception ex)
                {
                    throw new MdkLocalException(_logger, ex, "MA99", "send url does not create.");
                }

                _merchantConfig.CheckMerchantConfig(); //CC-ID, secretKeyの入力チェック

                _logger.LogInformation("=========== connect url      ==> " + vSendUrl);

                string sUserAgent = _merchantConfig.GetUserAgent();
                _logger.LogInformation("=========== user agent       ==> " + sUserAgent);

                //通信エラー時の確認
                if (MerchantConfig.MdkErrorReturn == _merchantConfig.GetValue("MDK_ERROR_MODE"))
                {
                    throw new MdkLocalException(_logger, "MA99", "");
                }

                //リクエストJSONを文字列化
                string sRequestJson = JsonConvert.SerializeObject(requestDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });

                //マスク対象項目のマスキング
                string sMaskedLog = MdkUtil.MaskJson(sRequestJson, _merchantConfig.MaskedItems);
                // As in the other overloads, only the masked copy is logged or stored. The
                // unmasked JSON is signed and sent.
                requestDto.MaskedLog = sMaskedLog;

                _logger.LogDebug("========== request mct data ==> " + sMaskedLog);

                string sParams = AppendConnectParam(sRequestJson);

                Connection connection = new Connection(_logger, _merchantConfig);
                string sResponseJson = await connection.Execute(vSendUrl, sParams, httpClient);
                ContentHandler contentHandler = new ContentHandler(_merchantConfig);
                // The object-based SetResponseProperties fills the reflected response instance,
                // and its result replaces responseDto.
                responseDto = contentHandler.SetResponseProperties(sResponseJson, responseDto);

                _logger.LogInformation("=========== response json    ==> " + Util.DeleteReturn(responseDto.ToString()));

                _logger.LogDebug("Transaction.execute() end");
                return responseDto;

            }
            catch (MdkLocalException ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                // This nested try is needed because GetErrorResponse uses reflection and
                // SetProperty, and both can throw, for example when the response instance is null.
                try
                {
                    return GetErrorResponse(requestDto, ex.GetErrCode(), ex.GetErrMsg());
                }
                catch (Exception e)
                {
                    new MdkLocalException(_logger, e, "MA99", null);
                    // When even a failure DTO cannot be built, this overload returns null instead
                    // of throwing. Callers must handle a null result.
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                try
                {
                    //unexpected errorの場合はMA99のMdkLocalExceptionをスローする
                    object responseDto = GetErrorResponse(requestDto, "MA99", ex.Message);
                    new MdkLocalException(_logger, ex, "MA99", null);
                    // The reflected failure DTO is returned as object. Its runtime type is the
                    // request type's name with RequestDto replaced by ResponseDto.
                    return responseDto;
                }
                catch (Exception e)
                {
                    new MdkLocalException(_logger, e, "MA99", null);
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>決済処理リクエスト実行.</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <returns>レスポンスDTO</returns>
        /// <remarks>
        /// 決済処理リクエストの実行を行います。<br/>
        /// 処理結果ステータスによらず本メソッドの戻り値となる決済結果に関わるデータを格納したレスポンスDTOが取得できます。<br/>
        /// レスポンスDTOを基に結果参照処理を行ってください。<br/>
        /// </remarks>
        public object Execute(IRequestDto requestDto)
        {

            try
            {
                _logger.LogDebug("Transaction.execute() start");

                // This is the blocking counterpart of the object-returning overload. Response type
                // lookup, error handling and the null result on failure are the same.
                object responseDto = GetResponseInstance(requestDto);
                if (Util.IsNull(responseDto))
                {
                    // レスポンスクラスが見つからない場合、システムエラー例外を発生させる
                    throw new Exception(new StringBuilder("Not found response dto class. [").Append(GetResponseDtoName(requestDto)).Append("]").ToString());
                }

                //リクエスト送信先URL取得
                string vSendUrl;
                try
                {
                    vSendUrl = CreateSendUrl(requestDto);

                    //リクエスト送信先URLパターンのチェック
                    _merchantConfig.CheckServerUrl(vSendUrl);
                }
                catch (MdkLocalException ex)
                {
                    try
                    {
                        return GetErrorResponse(requestDto, ex.GetErrCode(), ex.GetErrMsg());
                    }
                    catch (Exception ex2)
                    {
                        throw new MdkLocalException(_logger, ex2, "MA99", null);
                    }
                }
                catch (Exception ex)
                {
                    throw new MdkLocalException(_logger, ex, "MA99", "send url does not create.");
                }

                _merchantConfig.CheckMerchantConfig(); //CC-ID, secretKeyの入力チェック

                _logger.LogInformation("=========== connect url      ==> " + vSendUrl);

                string sUserAgent = _merchantConfig.GetUserAgent();
                _logger.LogInformation("=========== user agent       ==> " + sUserAgent);

                //通信エラー時の確認
                if (MerchantConfig.MdkErrorReturn == _merchantConfig.GetValue("MDK_ERROR_MODE"))
                {
                    throw new MdkLocalException(_logger, "MA99", "");
                }

                //リクエストJSONを文字列化
                string sRequestJson = JsonConvert.SerializeObject(requestDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });

                //マスク対象項目のマスキング
                string sMaskedLog = MdkUtil.MaskJson(sRequestJson, _merchantConfig.MaskedItems);
                requestDto.MaskedLog = sMaskedLog;

                _logger.LogDebug("========== request mct data ==> " + sMaskedLog);

                string sParams = AppendConnectParam(sRequestJson);

                Connection connection = new Connection(_logger, _merchantConfig);
                // This is the synchronous send, with no HttpClient given.
                string sResponseJson = connection.Execute(vSendUrl, sParams);
                ContentHandler contentHandler = new ContentHandler(_merchantConfig);
                responseDto = contentHandler.SetResponseProperties(sResponseJson, responseDto);

                _logger.LogInformation("=========== response json    ==> " + Util.DeleteReturn(responseDto.ToString()));

                _logger.LogDebug("Transaction.execute() end");
                return responseDto;

            }
            catch (MdkLocalException ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                try
                {
                    // As in the async object overload, the failure DTO is built by reflection and
                    // may not exist, which is why this call sits in its own try.
                    return GetErrorResponse(requestDto, ex.GetErrCode(), ex.GetErrMsg());
                }
                catch (Exception e)
                {
                    new MdkLocalException(_logger, e, "MA99", null);
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Transaction.execute() end");
                try
                {
                    //unexpected errorの場合はMA99のMdkLocalExceptionをスローする
                    object responseDto = GetErrorResponse(requestDto, "MA99", ex.Message);
                    new MdkLocalException(_logger, ex, "MA99", null);
                    return responseDto;
                }
                catch (Exception e)
                {
                    new MdkLocalException(_logger, e, "MA99", null);
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>決済処理リクエストの送信URLを生成</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <returns>生成した送信URL</returns>
        /// <remarks>
        /// 決済処理リクエストの送信URLを生成を行います。<br/>
        /// リクエスト情報のサービスタイプ、サービスコマンドを判別して送信URLを作成する。<br/>
        /// </remarks>
        private string CreateSendUrl(IRequestDto requestDto)
        {
            // The URL has the form SERVER_URL[/SPECIAL_CONTEXT]/payment
            // segment/version/ServiceCommand/ServiceType. For example, with server S, payment "p",
            // version "v", command "Search", type "card" and a concrete order id, the result is
            // S/p-searchbyid/v/Search/card.
            string sServerUrl = _merchantConfig.GetValue("SERVER_URL");
            string sServiceType = requestDto.ServiceType;
            string serviceCommand = requestDto.ServiceCommand;

            string addUrlPayment = _merchantConfig.GetValue("ADD_URL_PAYMENT");
            string addUrlPaymentVersion = _merchantConfig.GetValue("ADD_URL_PAYMENT_VERSION");
            string specialContext = _merchantConfig.GetValue("SPECIAL_CONTEXT");

            // PAYNOWID_SERVICE_TYPE is split on commas and compared exactly, with no trimming. A
            // list "card, em" matches "card" but not "em", because the second entry keeps its
            // leading space. A match switches to the ADD_URL_VTID segment and version.
            if (Array.Exists(_merchantConfig.GetValue("PAYNOWID_SERVICE_TYPE").Split(new char[] { ',' }), paynowidServiceType => paynowidServiceType.Equals(sServiceType)))
            {
                addUrlPayment = _merchantConfig.GetValue("ADD_URL_VTID");
                addUrlPaymentVersion = _merchantConfig.GetValue("ADD_URL_VTID_VERSION");
            }

            // The search suffix is added only while the payment segment is still ADD_URL_PAYMENT,
            // so a service type routed to the VTID segment never gets it.
            if (addUrlPayment == _merchantConfig.GetValue("ADD_URL_PAYMENT") && serviceCommand == SERVICE_COMMAND_SEARCH)
            {
                addUrlPayment = addUrlPayment + HYPHEN + SEARCH_SERVER;
                // For the "Search" command, the DTO must implement ISearchRequestDto. Otherwise
                // the cast throws, and Execute reports MA99.
                ISearchRequestDto searchRequestDto = (ISearchRequestDto)requestDto;
                // A missing SearchParameters or Common gives a null orderId instead of throwing.
                String orderId = searchRequestDto.SearchParameters?.Common?.OrderId;
                String requestId = searchRequestDto.RequestId;
                // && binds tighter than ||. The strict server is chosen when the order id is
                // non-blank and has no '*', or when the request id is non-blank. "A001" selects
                // byid, while "A*" with no request id stays on plain search.
                if (!string.IsNullOrWhiteSpace(orderId) && !orderId.Contains("*") || !string.IsNullOrWhiteSpace(requestId))
                {
                    // The suffix is appended with no separator, so "p-search" becomes
                    // "p-searchbyid".
                    addUrlPayment += SEARCH_STRICT_SERVER;
                }
            }

            //3G Payment Gateway ダミー環境で利用する場合の追加処理
            if (MerchantConfig.DummyMode == _merchantConfig.GetValue("DUMMY_REQUEST"))
            {
                // The dummy prefix is added after the search suffix, which gives for example
                // "test-p-searchbyid".
                addUrlPayment = DUMMY_SERVER + HYPHEN + addUrlPayment;
            }

            // A null, empty or whitespace-only SPECIAL_CONTEXT leaves its segment out entirely, so
            // no empty path segment "//" appears.
            if (string.IsNullOrWhiteSpace(specialContext))
            {
                return sServerUrl
                    + SLASH + addUrlPayment
                    + SLASH + addUrlPaymentVersion
                    + SLASH + serviceCommand
                    + SLASH + sServiceType;
            }
            else
            {
                return sServerUrl
                    + SLASH + specialContext
                    + SLASH + addUrlPayment
                    + SLASH + addUrlPaymentVersion
                    + SLASH + serviceCommand
                    + SLASH + sServiceType;
            }
        }

        /// <summary>
        /// <para>レスポンスDTOクラスのインスタンス生成</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <returns>生成したレスポンスDTO</returns>
        private object GetResponseInstance(object requestDto)
        {
            try
            {
                string sResponseDtoName = GetResponseDtoName(requestDto);

                // The assembly-qualified name is split at its first comma only. Element 0 is the
                // full type name, and the last element is the whole assembly display name,
                // including version, culture and key token.
                string[] assemblyName = requestDto.GetType().AssemblyQualifiedName.Split(new char[] { ',' }, 2);
                Assembly asm = Assembly.Load(new AssemblyName(assemblyName.Last()));
                // The response class is looked up in the same assembly as the request class.
                // Assembly.GetType returns null when the name is missing.
                Type type = asm.GetType(sResponseDtoName);

                // If the type is null or has no public parameterless constructor, CreateInstance
                // throws. The catch below turns that into a null return.
                return Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                // Failures are logged only at debug level, so a missing response class shows up to
                // the caller just as a null.
                _logger.LogDebug("ex.Message" + ex.Message);
                _logger.LogDebug(ex.StackTrace);
                _logger.LogDebug("requestDto Type:" + requestDto.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// <para>レスポンスDTOクラスのインスタンス生成</para>
        /// </summary>
        /// <returns>生成したレスポンスDTO</returns>
        private static T GetResponseInstance<T>() where T : IResponseDto, new()
        {
            // new T() always creates a fresh instance, so the generic path needs no reflection.
            return new T();
        }

        /// <summary>
        /// <para>レスポンスDTOクラスのフルパス取得</para>
        /// </summary>
        /// <param name="requestDto">リクエスト情報をセットしたDTO</param>
        /// <returns>レスポンスDTOのクラス名</returns>
        private static string GetResponseDtoName(object requestDto)
        {
            string reqDtoName = requestDto.GetType().FullName;
            // Replace changes every occurrence, namespace included. For example,
            // "a.RequestDtos.CardRequestDto" becomes "a.ResponseDtos.CardResponseDto". A name
            // without "RequestDto" comes back unchanged, which points back at the request type.
            return reqDtoName.Replace("RequestDto", "ResponseDto");
        }

        /// <summary>
        /// <para>DTOのプロパティを設定してレスポンスDTOを作成する</para>
        /// </summary>
        /// <param name="dto">クラス情報</param>
        /// <param name="propertyName">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        /// <returns>プロパティ情報をセットしたレスポンスDTO</returns>
        private static object SetProperty(object dto, string propertyName, string value)
        {
            // GetProperty returns null for a missing property, so the next line would throw.
            // GetSetMethod() sees only a public setter, and without one the value is silently
            // skipped.
            PropertyInfo prop = dto.GetType().GetProperty(propertyName);
            if (prop.GetSetMethod() != null)
            {
                prop.SetValue(dto, value, null); //値をセット
            }
            // The same instance is returned, which lets callers chain calls by reassigning the
            // result.
            return dto;
        }

        /// <summary>
        /// <para>JSON形式の文字列に、バージョン、ダミーリクエスト、加盟店CC-ID、認証ハッシュを要素として追加</para>
        /// </summary>
        /// <param name="json">リクエスト情報のJSON文字列</param>
        /// <returns>JSON形式の文字列</returns>
        /// <remarks>
        /// 取得したJSON形式の文字列に、バージョン、ダミーリクエスト、加盟店CC-ID、認証ハッシュを要素として追加します。<br/>
        /// </remarks>
        private string AppendConnectParam(String json)
        {
            // An empty string is returned as the request body when no merchant settings are
            // present.
            if (_merchantConfig == null)
            {
                return "";
            }
            // Only a JSON object gets the envelope. An array or a primitive value is returned
            // unchanged, with no CC-ID or auth hash.
            object jsonObject = JsonConvert.DeserializeObject(json);
            if (jsonObject.GetType() != typeof(JObject))
            {
                return json;
            }
            JObject jsonDeserialized = (JObject)jsonObject;

            string merchantCcId = _merchantConfig.GetValue("MERCHANT_CC_ID");
            string merchantSecretKey = _merchantConfig.GetValue("MERCHANT_SECRET_KEY");
            string dummyRequest = _merchantConfig.GetValue("DUMMY_REQUEST");

            // JObject.Add throws when the property already exists. A DTO that itself serializes
            // txnVersion, dummyRequest or merchantCcid therefore ends in the MA99 failure path.
            jsonDeserialized.Add("txnVersion", _merchantConfig.GetValue("MDK_DTO_VERSION"));
            jsonDeserialized.Add("dummyRequest", dummyRequest);
            jsonDeserialized.Add("merchantCcid", merchantCcId);

            // This exact string, with the three added fields, is what gets hashed, so any change
            // to it changes authHash.
            string paramJson = JsonConvert.SerializeObject(jsonDeserialized);

            // The masked copy logged here includes the added version, dummy flag and CC-ID. The
            // hash is still computed over the unmasked text.
            string paramMaskedJson = MdkUtil.MaskJson(paramJson, _merchantConfig.MaskedItems);
            _logger.LogInformation("=========== request mdk data ==> " + paramMaskedJson);

            // The digest combines the CC-ID, the serialized params and the secret key. The server
            // can check it only if the params it receives serialize to the same text.
            string authHash = HashUtils.GetInstance.GetDigest(merchantCcId, paramJson, merchantSecretKey);

            // The params object is rebuilt from the exact text that was hashed, so the body sent
            // mirrors that string.
            jsonDeserialized = (JObject)JsonConvert.DeserializeObject(paramJson);

            // The final body has the shape {"params":{...DTO fields, txnVersion, dummyRequest,
            // merchantCcid},"authHash":"..."}.
            JObject jsonDeserializedParams = new JObject
            {
                { "params", jsonDeserialized },
                { "authHash", authHash }
            };
            return JsonConvert.SerializeObject(jsonDeserializedParams);
        }

        /// <summary>
        /// <para>ローカルエラー使用したエラーレスポンスのDTO取得</para>
        /// </summary>
        /// <param name="requestDto">リクエストDTO</param>
        /// <param name="vResultCode">結果ステータスコード</param>
        /// <param name="errorMessage">処理結果に対するエラーメッセージ</param>
        /// <returns>エラーに対するレスポンス情報を設定したレスポンスDTO</returns>
        private object GetErrorResponse(object requestDto,
                                        string vResultCode,
                                        string errorMessage)
        {
            // This builds a fresh instance by reflection. If that yields null, SetProperty throws,
            // and Execute's nested catches turn that into a null result.
            object responseDto = GetResponseInstance(requestDto);
            // Mstatus is always set first, and the code and message are set only when present.
            responseDto = SetProperty(responseDto, "Mstatus", "failure");
            // A four-character code is padded with twelve zeros, so "MA99" becomes
            // "MA99000000000000". Codes of any other length are kept as they are.
            if (!Util.IsNull(vResultCode) && vResultCode.Length == 4)
            {
                vResultCode += "000000000000";
            }
            // A null or empty code or message leaves that property at its default, because
            // Util.IsNull treats "" as null.
            if (!Util.IsNull(vResultCode))
            {
                responseDto = SetProperty(responseDto, "VResultCode", vResultCode);
            }
            if (!Util.IsNull(errorMessage))
            {
                responseDto = SetProperty(responseDto, "MerrMsg", errorMessage);
            }
            return responseDto;
        }

        /// <summary>
        /// <para>ローカルエラー使用したエラーレスポンスのDTO取得</para>
        /// </summary>
        /// <param name="vResultCode">結果ステータスコード</param>
        /// <param name="errorMessage">処理結果に対するエラーメッセージ</param>
        /// <returns>エラーに対するレスポンス情報を設定したレスポンスDTO</returns>
        private T GetErrorResponse<T>(string vResultCode, string errorMessage) where T : IResponseDto, new()
        {
            // This is the generic twin of the reflection version. It sets the fields through
            // IResponseDto, so no property lookup can fail.
            T responseDto = GetResponseInstance<T>();
            responseDto.Mstatus = "failure";
            if (!Util.IsNull(vResultCode) && vResultCode.Length == 4)
            {
                // The same padding rule applies here: four characters plus twelve zeros, for
                // sixteen in all.
                vResultCode += "000000000000";
            }
            if (!Util.IsNull(vResultCode))
            {
                responseDto.VResultCode = vResultCode;
            }
            if (!Util.IsNull(errorMessage))
            {
                responseDto.MerrMsg = errorMessage;
            }
            return responseDto;
        }
    }
}
