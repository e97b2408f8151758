namespace Flavie {
  /// <summary>
  /// プレイリストを閉じている間も保持する再生リストのアイテム
  /// </summary>
  public class playListItem {
    /// <summary>
    /// 表示名
    /// </summary>
    public string title;

    /// <summary>
    /// ファイルパス
    /// </summary>
    public string filePath;

    /// <summary>
    /// アイテムの初期化
    /// </summary>
    public playListItem(string title, string filePath) {
      this.title = title;
      this.filePath = filePath;
    }
  }
}
