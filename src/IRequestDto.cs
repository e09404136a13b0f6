namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// リクエスト DTO 構造体 インターフェース
    /// </summary>
    /// <remarks>
    /// リクエストDTO構造体のインターフェースです
    /// </remarks>
    public interface IRequestDto
    {
        /// <summary>
        /// サービスタイププロパティ
        /// </summary>
        string ServiceType { get; }

        /// <summary>
        /// サービスコマンドプロパティ
        /// </summary>
        string ServiceCommand { get; }

        /// <summary>
        /// マスキングログ プロパティ
        /// </summary>
        string MaskedLog { set; }
    }
}
