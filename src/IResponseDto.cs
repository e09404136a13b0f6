namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// レスポンス DTO 構造体 インターフェース
    /// </summary>
    /// <remarks>
    /// レスポンスDTO構造体のインターフェースです
    /// </remarks>
    public interface IResponseDto
    {
        /// <summary>
        /// サービスタイププロパティ
        /// </summary>
        string ServiceType { get; set; }

        /// <summary>
        /// 結果ステータスプロパティ
        /// </summary>
        string Mstatus { get; set; }

        /// <summary>
        /// 結果ステータスコードプロパティ
        /// </summary>
        string VResultCode { get; set; }

        /// <summary>
        /// 結果ステータスメッセージプロパティ
        /// </summary>
        string MerrMsg { get; set; }
    }
}
