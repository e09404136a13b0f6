namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// 検索リクエスト DTO 構造体 インターフェース
    /// </summary>
    /// <remarks>
    /// 検索リクエストDTO構造体のインターフェースです
    /// </remarks>
    public interface ISearchRequestDto
    {
        /// <summary>
        /// リクエストID プロパティ
        /// </summary>
        /// <remarks>
        /// リクエストIDに対するプロパティです
        /// </remarks>
        string RequestId { get; }

        /// <summary>
        /// 検索パラメータ プロパティ
        /// </summary>
        /// <remarks>
        /// 検索パラメータに対するプロパティです
        /// </remarks>
        ISearchParameters SearchParameters { get; }
    }

    /// <summary>
    /// 検索パラメータ 構造体 インターフェース
    /// </summary>
    /// <remarks>
    /// 検索パラメータ構造体のインターフェースです
    /// </remarks>
    public interface ISearchParameters
    {
        /// <summary>
        /// 共通検索パラメータ プロパティ
        /// </summary>
        /// <remarks>
        /// 共通検索パラメータに対するプロパティです
        /// </remarks>
        ICommonSearchParameter Common { get; }
    }

    /// <summary>
    /// 共通検索パラメータ 構造体 インターフェース
    /// </summary>
    /// <remarks>
    /// 共通検索パラメータ構造体のインターフェースです
    /// </remarks>
    public interface ICommonSearchParameter
    {
        /// <summary>
        /// 加盟店注文番号 プロパティ
        /// </summary>
        /// <remarks>
        /// 加盟店注文番号に対するプロパティです
        /// </remarks>
        string OrderId { get; }

        /// <summary>
        /// 決済遷移状態管理IDリスト プロパティ
        /// </summary>
        /// <remarks>
        /// 決済遷移状態管理IDリストに対するプロパティです
        /// </remarks>
        string[] OrderStatus { get; }

        /// <summary>
        /// サービスレベル命令メッセージ プロパティ
        /// </summary>
        /// <remarks>
        /// サービスレベル命令メッセージに対するプロパティです
        /// </remarks>
        string[] Command { get; }

        /// <summary>
        /// 処理結果 プロパティ
        /// </summary>
        /// <remarks>
        /// 処理結果に対するプロパティです
        /// </remarks>
        string[] Mstatus { get; }
    }
}
