namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// <para>MDK Library(.Net版）で使用する定数クラス</para>
    /// </summary>
    /// <remarks>
    /// MDK Library(.Net版）で使用する定数クラス。
    /// </remarks>
    public static class Constants
    {
        /// <summary>ダブルクオート１－エスケープ前</summary>
        public const string DquoteChar = "\"";
        /// <summary>ダブルクオート２－エスケープ後</summary>
        public const string DquoteCharEscape = @"\""";
        /// <summary>アンド－エスケープ前</summary>
        public const string ParamUniteChar = "&";
        /// <summary>アンド－エスケープ後</summary>
        public const string ParamUniteCharEscape = @"\&";
        /// <summary>等号</summary>
        public const string NvUniteChar = "=";
        /// <summary>ドット</summary>
        public const string NSep = ".";
        /// <summary>任意情報プリポジット</summary>
        public const string ExparamPreposit = "exparam";
        /// <summary>カード番号項目名</summary>
        public const string ItemCardnumber = "CARDNUMBER";
        /// <summary>認証トークン項目名</summary>
        public const string ItemJcntoken = "JCNTOKEN";
        /// <summary>認証トークン　元会員番号項目名</summary>
        public const string ItemJcntokenmembernum = "JCNTOKENMEMBERNUM";
        /// <summary>メールアドレス項目１</summary>
        public const string ItemMailaddr = "MAILADDR";
        /// <summary>メールアドレス項目２</summary>
        public const string ItemMailaddress = "MAILADDRESS";

        /// <summary>マスク文字列</summary>
        public const string MaskedValue = "******";

        /// <summary>電文XMLレスポンス要素名Root</summary>
        public const string ElemResultRoot = "result";
        /// <summary>任意パラメータ要素名start</summary>
        public const string ElemExresultSt = "<exresult>";
        /// <summary>任意パラメータ要素名end</summary>
        public const string ElemExresultEn = "</exresult>";
        /// <summary>任意パラメータ要素名null</summary>
        public const string ElemExresultNo = "<exresult/>";
        /// <summary>オプションリスト要素名start</summary>
        public const string ElemOptionsSt = "<optionResults>";
        /// <summary>オプションリスト要素名end</summary>
        public const string ElemOptionsEn = "</optionResults>";
        /// <summary>オプションリスト要素名null</summary>
        public const string ElemOptionsNo = "<optionResults/>";
        /// <summary>リクエストDTOの基底クラス名称</summary>
        public const string BaseDtoRequest = "RequestDto";
        /// <summary>レスポンスDTOの基底クラス名称</summary>
        public const string BaseDtoResponse = "ResponseDto";

        /// <summary>マスク後JSONプロパティ名</summary>
        public const string PropertyMaskedLog = "MaskedLog";
        /// <summary>リクエスト要素名</summary>
        public const string RequestBodyElementName = "3gpsBody";
        /// <summary>MAWFのキーストアエイリアス名</summary>
        public const string MerchantKeyAlias = "merchantKeyAlias";
        /// <summary>TGのキーストアエイリアス名</summary>
        public const string TgatewayKeyAlias = "tgatewayKeyAlias";

        /// <summary>リクエストの時刻フォーマット</summary>
        public const string RequestDateFormat = "yyyyMMddHHmmssfff";
        /// <summary>通知パラメータの符号化方式</summary>
        public const string ParamaterEncoding = "UTF-8";

        /// <summary>リクエスト要素名・バージョン</summary>
        public const string RequestElementNameVersion = "txnVersion";
        /// <summary>リクエスト要素名・ダミー要求</summary>
        public const string RequestElementNameDummy = "dummyRequest";
        /// <summary>リクエスト要素名・リクエスト日</summary>
        public const string RequestElementNameReqdate = "requestDatetimeGMT";
        /// <summary>リクエスト要素名・加盟店CC-ID</summary>
        public const string RequestElementNameMctid = "merchantCcid";
        /// <summary>リクエスト要素名・認証ハッシュ</summary>
        public const string RequestElementNameAhash = "authHash";

        //レスポンスの処理結果
        /// <summary>ステータスの変換値_エラー</summary>
        public const string ResponseStatusError = "failure";

        /// <summary>レスポンスプロパティ名_処理結果</summary>
        public const string ResponseProertyStatus = "Mstatus";
        /// <summary>レスポンスプロパティ名_ステータスコード</summary>
        public const string ResponseProertyResultCode = "VResultCode";
        /// <summary>レスポンスプロパティ名_エラーメッセージ</summary>
        public const string ResponseProertyErrorMessage = "MerrMsg";
        /// <summary>レスポンスプロパティ名_レスポンス全体XML</summary>
        public const string ResponseProertyResultXml = "ResultXml";

        /// <summary>資源ファイル名 MDKのDTOのdll</summary>
        public const string ResourceFileNameMdkdto = "tgMdkDto.dll";
        /// <summary>資源ファイル MDKのDTOの名前空間</summary>
        public const string ResourceFileMdkdtoNamespace = "jp.norvazo.tercerog.mdk.dto";
    }
}
