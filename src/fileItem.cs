namespace Flavie {
  /// <summary>
  /// 再生リストボックスのアイテム
  /// </summary>
  public class fileItem {
    /// <summary>
    /// 追加順の通し番号
    /// </summary>
    public int no;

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
    public fileItem(int no, string title, string filePath) {
      this.no = no;
      this.title = title;
      this.filePath = filePath;
    }

    /// <summary>
    /// 表示名を返す
    /// </summary>
    public override string ToString() {
      return title;
    }
  }
}
