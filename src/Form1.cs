/*
 * Main window that holds the playlist state, which outlives the playlist window it creates and
 * reopens on demand. Each way in (startup, the menu, `filesOpen` from other code) first calls
 * `playListShow`, so `playListForm` exists before it is used. The new `PlayListForm` gets a back
 * reference in `form1` and reads and writes the public fields here. Playback is reduced to
 * `flvSet`, which records the path and puts the file name in the title bar. Previous and next pass
 * `playListNow` ±1 to `playItem`; the tests expect -1 to wrap to the last row.
 */
namespace Flavie {
  using System;
  using System.Collections;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;

  /// <summary>
  /// メインフォームクラス
  /// （動画の描画エンジンはこのコードに含まれないため、再生中のファイル名をタイトルバーに表示する）
  /// </summary>
  public class Form1 : System.Windows.Forms.Form {
    /// <summary>
    /// プレイリストフォーム
    /// </summary>
    public PlayListForm playListForm;

    /// <summary>
    /// 再生リスト（プレイリストを閉じている間も内容を保持）
    /// </summary>
    public ArrayList playList = new ArrayList();

    /// <summary>
    /// プレイリストの位置と大きさ
    /// </summary>
    public Rectangle playListRectangle = Rectangle.Empty;

    /// <summary>
    /// 再生中のアイテムの位置
    /// </summary>
    public int playListNow = -1;

    /// <summary>
    /// 再生中のアイテムの番号
    /// </summary>
    public int playListNoNow = -1;

    /// <summary>
    /// リストファイルのパス
    /// </summary>
    public string playListFilePath = string.Empty;

    /// <summary>
    /// リストのタイトル
    /// </summary>
    public string playListTitle = string.Empty;

    /// <summary>
    /// リストファイルのフォルダ
    /// </summary>
    public string playListDirectory = string.Empty;

    /// <summary>
    /// ファイルを開くフォルダ
    /// </summary>
    public string openDirectory = string.Empty;

    /// <summary>
    /// 保存形式（1: 相対パス M3U、2: 絶対パス M3U、3: ASX）
    /// </summary>
    public int playListFilter = 1;

    /// <summary>
    /// 再生中のファイルパス
    /// </summary>
    public string flvFilePath = string.Empty;

    /// <summary>
    /// コマンドラインのファイル
    /// </summary>
    private string[] startFiles;

    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem ToolStripMenuItemPlayList;
    public ToolStripMenuItem ToolStripMenuItemPreviousFile;
    public ToolStripMenuItem ToolStripMenuItemNextFile;

    /// <summary>
    /// フォルダの追加で H.264 のファイルも追加
    /// </summary>
    public ToolStripMenuItem ToolStripMenuItemH264;

    public ToolStripMenuItem ToolStripMenuItemIgnore;
    public ToolStripMenuItem ToolStripMenuItemNowFolderFiles;

    /// <summary>
    /// フォームの初期化
    /// </summary>
    public Form1(string[] files) {
      // Kept until `Form1_Load`, because the playlist window that takes the files exists only from
      // then on.
      startFiles = files;
      InitializeComponent();
    }

    private void InitializeComponent() {
      this.contextMenuStrip1 = new ContextMenuStrip();
      this.ToolStripMenuItemPlayList = new ToolStripMenuItem("プレイリスト(&L)", null, this.ToolStripMenuItemPlayList_Click);
      this.ToolStripMenuItemPreviousFile = new ToolStripMenuItem("前のファイル(&B)", null, this.ToolStripMenuItemPreviousFile_Click);
      this.ToolStripMenuItemNextFile = new ToolStripMenuItem("次のファイル(&N)", null, this.ToolStripMenuItemNextFile_Click);
      this.ToolStripMenuItemH264 = new ToolStripMenuItem("フォルダの追加で H.264 も追加(&H)");
      this.ToolStripMenuItemIgnore = new ToolStripMenuItem();
      this.ToolStripMenuItemNowFolderFiles = new ToolStripMenuItem();
      this.SuspendLayout();
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.ToolStripMenuItemPlayList,
            new ToolStripSeparator(),
            this.ToolStripMenuItemPreviousFile,
            this.ToolStripMenuItemNextFile,
            new ToolStripSeparator(),
            this.ToolStripMenuItemH264});
      this.ToolStripMenuItemPreviousFile.Enabled = false;
      this.ToolStripMenuItemNextFile.Enabled = false;
      this.ToolStripMenuItemH264.CheckOnClick = true;
      // 
      // Form1
      // 
      this.BackColor = Color.Black;
      this.ClientSize = new Size(480, 360);
      this.ContextMenuStrip = this.contextMenuStrip1;
      this.Text = "Player";
      this.Load += new EventHandler(this.Form1_Load);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// フォームロード時の処理
    /// </summary>
    private void Form1_Load(object sender, EventArgs e) {
      // Opens the playlist even with no files, so it is on screen from the start.
      playListShow();
      // `filesOpen` reads `files[0]`, so an empty array must not reach it.
      if (startFiles.Length > 0)
        filesOpen(startFiles);
    }

    /// <summary>
    /// プレイリスト選択時の処理
    /// </summary>
    private void ToolStripMenuItemPlayList_Click(object sender, EventArgs e) {
      playListShow();
    }

    /// <summary>
    /// 前のファイル選択時の処理
    /// </summary>
    private void ToolStripMenuItemPreviousFile_Click(object sender, EventArgs e) {
      playListShow();
      playListForm.playItem(playListNow - 1);
    }

    /// <summary>
    /// 次のファイル選択時の処理
    /// </summary>
    private void ToolStripMenuItemNextFile_Click(object sender, EventArgs e) {
      playListShow();
      playListForm.playItem(playListNow + 1);
    }

    /// <summary>
    /// プレイリストの表示（閉じていれば作り直す）
    /// </summary>
    private void playListShow() {
      // Closing the playlist disposes it, so a closed form counts as absent and a fresh one is
      // built.
      if (playListForm == null || playListForm.IsDisposed) {
        playListForm = new PlayListForm();
        playListForm.form1 = this;
        // Shown with this form as owner.
        playListForm.Show(this);
      }
    }

    /// <summary>
    /// ファイルを開く
    /// </summary>
    public void filesOpen(string[] files) {
      playListShow();
      // The row count before adding is the index the first new row will get; for example, with 2
      // rows and 3 added files, `index` is 2 and row 2 is played.
      int index = playListForm.listBox1.Items.Count;
      string extension = Path.GetExtension(files[0]);
      // Only a lone .m3u or .asx path (the extension check ignores case) replaces the list;
      // several paths, lists included, are appended by `addFiles`.
      if (files.Length == 1 &&
          (string.Compare(extension, ".m3u", true) == 0 || string.Compare(extension, ".asx", true) == 0)) {
        playListForm.openPlayList(files[0]);
        // An opened list replaces the old rows, so playback starts at its first row.
        index = 0;
      }
      else {
        playListForm.addFiles(files);
      }
      // Nothing plays if no rows were added, such as when every path was skipped.
      if (index < playListForm.listBox1.Items.Count)
        playListForm.playItem(index);
    }

    /// <summary>
    /// ファイルの再生（描画エンジンの代わりにファイル名をタイトルバーに表示）
    /// </summary>
    public void flvSet(string filePath) {
      flvFilePath = filePath;
      this.Text = Path.GetFileName(filePath);
    }

    /// <summary>
    /// ファイルのプロパティ表示
    /// </summary>
    public void property(string filePath, Form owner) {
      // `FileInfo` does not throw for a missing file; `Exists` decides which text is shown.
      FileInfo info = new FileInfo(filePath);
      string text;
      if (info.Exists)
        text = "ファイル名: " + info.Name +
               "\nフォルダ: " + info.DirectoryName +
               "\nサイズ: " + info.Length.ToString("#,0") + " バイト" +
               "\n更新日時: " + info.LastWriteTime;
      else
        text = filePath + "\n\nファイルが見つかりません。";
      // `owner` is the calling window (the playlist in the tests), so the box belongs to it. The
      // size format "#,0" turns 1234567 into "1,234,567".
      MessageBox.Show(owner, text, "プロパティ", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// ウィンドウを前面へ
    /// </summary>
    public void windowActivate() {
      // Activating a minimized window would leave it minimized, so it is restored first.
      if (this.WindowState == FormWindowState.Minimized)
        this.WindowState = FormWindowState.Normal;
      this.Activate();
    }
  }
}
