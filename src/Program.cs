namespace Flavie {
  using System;
  using System.IO;
  using System.Windows.Forms;

  /// <summary>
  /// エントリポイント
  /// </summary>
  public static class Program {
    /// <summary>
    /// コマンドラインのファイルを絶対パスにして渡してメインフォームを起動
    /// </summary>
    [STAThread]
    public static void Main(string[] args) {
      args = Array.ConvertAll(args, Path.GetFullPath);
      Application.EnableVisualStyles();
      Application.Run(new Form1(args));
    }
  }
}
