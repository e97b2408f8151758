/*
 * Tests that drive the real `Form1` and `PlayListForm`: each builds files in a fresh temporary
 * folder, starts the main form and then uses menus, keys, reflection-invoked handlers, window
 * messages and, for dragging, the real mouse through xdotool. After each action the tests pump the
 * message loop so queued work runs before they assert. Modal dialogs are answered from a timer
 * that fires inside their own loop. Parallel runs are disabled because all tests share the one UI
 * thread, the current directory and the program's mutex.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Flavie;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The playlist's jobs, run through Form1 and PlayListForm as the program joins them (under Xvfb).
/// </summary>
public class PlayerTests : IDisposable {
  /// <summary>
  /// A random folder per test, deleted with its files in `Dispose`.
  /// </summary>
  readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
  Form1 form1;
  System.Windows.Forms.Timer timer;

  /// <summary>
  /// Read live, because closing and reopening the playlist replaces the form.
  /// </summary>
  PlayListForm list { get { return form1.playListForm; } }

  public PlayerTests() {
    Directory.CreateDirectory(dir);
  }

  public void Dispose() {
    // A test may end with its dialog timer still waiting.
    if (timer != null) timer.Dispose();
    list.Dispose();
    form1.Dispose();
    Directory.Delete(dir, true);
  }

  string file(string name, string text = "x") {
    string path = Path.Combine(dir, name);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    // Lists are written in Shift_JIS, and the Japanese names in them read back correctly through
    // `openPlayList`.
    File.WriteAllText(path, text, name.EndsWith(".m3u") ? Encoding.GetEncoding("shift_jis") : new UTF8Encoding(false));
    return path;
  }

  void start(params string[] files) {
    form1 = new Form1(files);
    form1.Show();
    pump();
  }

  static void pump() {
    // About 100 ms of message handling, so events posted by the last action run before the test
    // asserts.
    for (int i = 0; i < 10; i++) {
      Application.DoEvents();
      Thread.Sleep(10);
    }
  }

  string[] titles() {
    return list.listBox1.Items.Cast<fileItem>().Select(item => item.title).ToArray();
  }

  string playing() {
    // Throws if nothing is playing, since `playListNow` is then -1.
    return ((fileItem)list.listBox1.Items[form1.playListNow]).title;
  }

  /// <summary>
  /// A depth-first search by text prefix that returns the first match, so a prefix must not also
  /// start an earlier item.
  /// </summary>
  static ToolStripMenuItem menu(ToolStripItemCollection items, string text) {
    foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>()) {
      if (item.Text.StartsWith(text)) return item;
      ToolStripMenuItem found = menu(item.DropDownItems, text);
      if (found != null) return found;
    }
    return null;
  }

  void click(string text) {
    menu(list.ContextMenuStrip.Items, text).PerformClick();
    pump();
  }

  /// <summary>Selects rows, then moves the mouse over the list, which is when the menu states follow the selection.</summary>
  void select(params int[] rows) {
    list.listBox1.ClearSelected();
    foreach (int row in rows) list.listBox1.SetSelected(row, true);
    // Calls the protected handler through reflection, so no real pointer is needed.
    typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
      .Invoke(list.listBox1, new object[] { new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0) });
  }

  void key(Keys keys) {
    // Key handlers run directly, without the list having focus.
    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
      .Invoke(list.listBox1, new object[] { new KeyEventArgs(keys) });
    pump();
  }

  /// <summary>Hands the next modal window to act from a timer that ticks inside its loop.</summary>
  void onDialog(Action<Form> act) {
    // Must start before the call that opens the dialog, because that call blocks until the dialog
    // closes.
    timer = new System.Windows.Forms.Timer { Interval = 100 };
    timer.Tick += delegate {
      Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
      if (dialog == null) return;
      // Disposed before `act` runs, so it fires only once even if `act` opens or closes windows.
      timer.Dispose();
      act(dialog);
    };
    timer.Start();
  }

  Color rowColor(int index) {
    Rectangle row = list.listBox1.GetItemRectangle(index);
    using (Bitmap bitmap = new Bitmap(list.listBox1.Width, list.listBox1.Height)) {
      list.listBox1.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
      // Sampled 5 px in from the row's right end at mid-height, away from the text, so only the
      // row background is read.
      return bitmap.GetPixel(row.Right - 5, row.Top + row.Height / 2);
    }
  }

  [Fact]
  public void startWithFilesListsThemAndPlaysFirst() {
    file("b.flv");
    file("a.flv");
    // `Main` turns the relative arguments into paths in this folder.
    Environment.CurrentDirectory = dir;
    string[] paths = null;
    string mainTitle = null, listTitle = null;
    timer = new System.Windows.Forms.Timer { Interval = 100 };
    // Polls until the list shows two rows, captures the state, then closes the main form, which
    // ends `Application.Run`.
    timer.Tick += delegate {
      form1 = Application.OpenForms.OfType<Form1>().FirstOrDefault();
      if (form1 == null || !list.Text.EndsWith("(2)")) return;
      paths = list.listBox1.Items.Cast<fileItem>().Select(item => item.filePath).ToArray();
      mainTitle = form1.Text;
      listTitle = list.Text;
      form1.Close();
    };
    timer.Start();
    Program.Main(new[] { "b.flv", "a.flv" });
    Assert.Equal(new[] { Path.Combine(dir, "b.flv"), Path.Combine(dir, "a.flv") }, paths);
    Assert.Equal("b.flv", mainTitle);
    Assert.Equal(" 名称未設定 - プレイリスト (2)", listTitle);
  }

  [Fact]
  public void addFilesExpandsLists() {
    start();
    file("b.flv");
    file("c.flv");
    // List files in the input are replaced by their entries; the entry "b.flv" in l.m3u is found
    // next to the list.
    list.addFiles(new[] { file("a.flv"), file("l.m3u", "b.flv"), file("l.asx", "<asx><entry><ref href=\"" + Path.Combine(dir, "c.flv") + "\"/></entry></asx>") });
    Assert.Equal(new[] { "a.flv", "b.flv", "c.flv" }, titles());
  }

  [Fact]
  public void addFolderTakesFlvAndH264WhenChecked() {
    start();
    foreach (string name in new[] { "d/a.flv", "d/b.mp4", "d/c.m4v", "d/e.mov", "d/f.txt" }) file(name);
    form1.openDirectory = Path.Combine(dir, "d");
    // F3 opens the folder dialog; its accept button takes `openDirectory` as set above.
    onDialog(dialog => dialog.AcceptButton.PerformClick());
    key(Keys.F3);
    Assert.Equal(new[] { "a.flv" }, titles());
    form1.ToolStripMenuItemH264.PerformClick();
    onDialog(dialog => dialog.AcceptButton.PerformClick());
    key(Keys.F3);
    // The earlier row stays, so a.flv appears twice; .txt is never taken.
    Assert.Equal(new[] { "a.flv", "a.flv", "b.mp4", "c.m4v", "e.mov" }, titles());
  }

  [Fact]
  public void dropFilesAndFolderAddsThem() {
    start();
    file("d/b.flv");
    DataObject data = new DataObject(DataFormats.FileDrop, new[] { file("a.flv"), Path.Combine(dir, "d") });
    typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
      .Invoke(list.listBox1, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy) });
    Assert.Equal(new[] { "a.flv", "b.flv" }, titles());
    // The folder becomes the one that holds the dropped items.
    Assert.Equal(dir, form1.openDirectory);
  }

  [Fact]
  public void dragMovesItemsInTheList() {
    start(file("a.flv"), file("b.flv"), file("c.flv"));
    // Brought to the front so the real mouse events reach it.
    list.Activate();
    pump();
    drag(0, 56);
    Assert.Equal(new[] { "b.flv", "c.flv", "a.flv" }, titles());
    // The playing mark follows the moved item rather than the row index.
    Assert.Equal("a.flv", playing());
    // Dropped outside the list, on the buttons below it, the rows stay where they were.
    drag(0, list.listBox1.Height + 15);
    Assert.Equal(new[] { "b.flv", "c.flv", "a.flv" }, titles());
    // The last row, which no longer stands in the list while it is dragged, moves to the top.
    drag(2, -40);
    Assert.Equal(new[] { "a.flv", "b.flv", "c.flv" }, titles());
  }

  /// <summary>Drags a row up or down by the given pixels with the real mouse.</summary>
  void drag(int row, int by) {
    // 10 px below a row's top edge.
    Point from = list.listBox1.PointToScreen(new Point(50, 10 + row * list.listBox1.ItemHeight));
    // A 2 px nudge toward the target starts the drag before the main move.
    StringBuilder moves = new StringBuilder("mousemove " + from.X + " " + from.Y + " sleep 0.3 mousedown 1 sleep 0.3 mousemove " + from.X + " " + (from.Y + Math.Sign(by) * 2) + " sleep 0.5");
    // Fourteen even steps; for `by` = 56 each step moves 4 px.
    for (int step = 1; step <= 14; step++) moves.Append(" mousemove " + from.X + " " + (from.Y + by * step / 14) + " sleep 0.1");
    moves.Append(" sleep 0.3 mouseup 1");
    Process xdotool = Process.Start("xdotool", moves.ToString());
    while (!xdotool.HasExited) pump();
    pump();
  }

  [Fact]
  public void deleteRemovesSelectedAndKeepsPlayingRow() {
    start(file("a.flv"), file("b.flv"), file("c.flv"), file("d.flv"));
    list.playItem(3);
    select(1, 2);
    click("削除");
    // Playing row 3 (d.flv) is kept while the two rows above it go.
    Assert.Equal(new[] { "a.flv", "d.flv" }, titles());
    // The selection moves to the row after the removed block.
    Assert.Equal(new[] { 1 }, list.listBox1.SelectedIndices.Cast<int>());
    Assert.Equal("d.flv", playing());
    key(Keys.Delete);
    // Each press removes the selected row and moves the selection on, so two presses empty the
    // list.
    key(Keys.Delete);
    Assert.Empty(titles());
    Assert.Equal(" 名称未設定 - プレイリスト (0)", list.Text);
  }

  [Fact]
  public void selectAllAndClearSelection() {
    start(file("a.flv"), file("b.flv"));
    select();
    key(Keys.Control | Keys.A);
    Assert.Equal(2, list.listBox1.SelectedItems.Count);
    key(Keys.Control | Keys.D);
    Assert.Empty(list.listBox1.SelectedItems);
  }

  [Fact]
  public void playPlaysSelectedOrFirstOrAsksForFiles() {
    start(file("a.flv"), file("b.flv"));
    select(1);
    key(Keys.Return);
    Assert.Equal("b.flv", form1.Text);
    list.listBox1.ClearSelected();
    // The playing row keeps its own color after the selection is cleared.
    Assert.Equal(Color.FromArgb(168, 51, 51), rowColor(1));
    Assert.NotEqual(Color.FromArgb(168, 51, 51), rowColor(0));
    // With nothing selected, the first row plays.
    click("再生");
    Assert.Equal("a.flv", form1.Text);
    click("新規作成");
    Form asked = null;
    onDialog(dialog => { asked = dialog; dialog.Close(); });
    // An empty list asks for files with the open dialog.
    click("再生");
    Assert.Equal("Open", asked.Text);
  }

  [Fact]
  public void previousAndNextWrapAround() {
    start(file("a.flv"), file("b.flv"), file("c.flv"));
    ToolStripItemCollection items = form1.ContextMenuStrip.Items;
    // Row 0 plays after start, so previous wraps to the last row and next wraps back to the first.
    menu(items, "前のファイル").PerformClick();
    Assert.Equal("c.flv", form1.Text);
    menu(items, "次のファイル").PerformClick();
    Assert.Equal("a.flv", form1.Text);
  }

  [Fact]
  public void newEmptiesTheListForGood() {
    start(file("a.flv"), file("b.flv"), file("c.flv"));
    list.openPlayList(file("l.m3u", "a.flv"));
    click("新規作成");
    Assert.Equal(" 名称未設定 - プレイリスト (0)", list.Text);
    click("閉じる");
    menu(form1.ContextMenuStrip.Items, "プレイリスト").PerformClick();
    pump();
    // The list stays empty after reopening, so the held items were cleared too.
    Assert.Empty(titles());
    Assert.Equal(" 名称未設定 - プレイリスト (0)", list.Text);
  }

  [Fact]
  public void openReadsRelativeAbsoluteNestedAndAsxLists() {
    start();
    string absolute = file("sub/絶対.flv");
    file("相対.flv");
    file("n.asx", "<asx><title>x</title><entry><title>入れ子</title><ref href=\"" + file("n.flv") + "\"/></entry></asx>");
    // Comment lines, a blank line, a relative path, an absolute path and a nested list are read;
    // the missing file is left out.
    string m3u = file("一覧.m3u", "#EXTM3U\r\n#EXTINF:1,相対\r\n相対.flv\r\n\r\n" + absolute + "\r\nn.asx\r\nない.flv\r\n");
    list.openPlayList(m3u);
    pump();
    Assert.Equal(new[] { "相対.flv", "絶対.flv", "入れ子" }, titles());
    // A list with relative entries gives format 1; the list with only an absolute path below gives
    // 2.
    Assert.Equal(1, form1.playListFilter);
    Assert.Equal(" 一覧.m3u - プレイリスト (3)", list.Text);
    list.openPlayList(file("abs.m3u", absolute));
    Assert.Equal(2, form1.playListFilter);
  }

  [Fact]
  public void saveWritesEachFormatThatOpensBack() {
    start(file("a.flv"), file("sub/b b.flv"), file("c+d.flv"));
    for (int filter = 1; filter <= 3; filter++) {
      string path = Path.Combine(dir, "saved" + filter + (filter < 3 ? ".m3u" : ".asx"));
      form1.playListFilePath = path;
      form1.playListFilter = filter;
      click("上書き保存");
      // Only the relative M3U holds the subfolder path with a backslash.
      Assert.Equal(filter == 1, File.ReadAllText(path).Contains("sub\\b b.flv"));
      list.openPlayList(path);
      pump();
      // The space and the plus sign survive the round trip in all three formats.
      Assert.Equal(new[] { Path.Combine(dir, "a.flv"), Path.Combine(dir, "sub/b b.flv"), Path.Combine(dir, "c+d.flv") },
        list.listBox1.Items.Cast<fileItem>().Select(item => item.filePath));
      // The format is taken back from the reopened file.
      Assert.Equal(filter, form1.playListFilter);
    }
  }

  [Fact]
  public void sortsKeepThePlayingRow() {
    start(file("b.flv"), file("z/a.flv"), file("c.flv"));
    list.playItem(0);
    click("ファイル名でソート");
    Assert.Equal(new[] { "a.flv", "b.flv", "c.flv" }, titles());
    Assert.Equal("b.flv", playing());
    click("パスとファイル名でソート");
    // Full paths compare the root files before the one in z.
    Assert.Equal(new[] { "b.flv", "c.flv", "a.flv" }, titles());
    click("逆順に並び替え");
    Assert.Equal(new[] { "a.flv", "c.flv", "b.flv" }, titles());
    Assert.Equal("b.flv", playing());
    click("ランダムに並び替え");
    // Any order is allowed so long as it is a permutation.
    Assert.Equal(new[] { "a.flv", "b.flv", "c.flv" }, titles().OrderBy(t => t));
    Assert.Equal("b.flv", playing());
  }

  [Fact]
  public void propertiesShowTheFileOrSayItIsMissing() {
    // gone.flv is never created, so its properties take the missing-file branch.
    start(file("a.flv", "12345"), Path.Combine(dir, "gone.flv"));
    string shown = null;
    Form owner = null;
    Action<Form> read = dialog => {
      // The message text is read from a private field of the box.
      shown = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
      owner = dialog.Owner;
      dialog.Close();
    };
    select(0);
    onDialog(read);
    click("プロパティ");
    Assert.Same(list, owner);
    Assert.Contains("a.flv", shown);
    Assert.Contains(dir, shown);
    Assert.Contains("5 バイト", shown);
    select(1);
    onDialog(read);
    click("プロパティ");
    Assert.Contains("見つかりません", shown);
  }

  [Fact]
  public void closeAndShowAgainRestoresItemsBoundsAndPlayingRow() {
    start(file("a.flv"), file("b.flv"));
    list.playItem(1);
    list.Bounds = new Rectangle(200, 150, 300, 250);
    pump();
    // Read back after pumping, since the window system may adjust the bounds that were set.
    Rectangle bounds = list.Bounds;
    PlayListForm closed = list;
    click("閉じる");
    Assert.True(closed.IsDisposed);
    menu(form1.ContextMenuStrip.Items, "プレイリスト").PerformClick();
    pump();
    Assert.Equal(new[] { "a.flv", "b.flv" }, titles());
    Assert.Equal(bounds, list.Bounds);
    // The playing highlight comes back on row 1.
    Assert.Equal(Color.FromArgb(168, 51, 51), rowColor(1));
  }

  [Fact]
  public void copyDataMessageAddsAndPlaysTheFile() {
    start(file("a.flv"));
    string path = file("b.flv");
    IntPtr text = Marshal.StringToHGlobalUni(path);
    COPYDATASTRUCT cds = new COPYDATASTRUCT { cbData = (path.Length + 1) * 2, lpData = text };
    // The message carries a pointer, so the record is copied to unmanaged memory, as the system
    // would do for another process.
    IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
    Marshal.StructureToPtr(cds, lParam, false);
    object message = Message.Create(list.Handle, 0x004A, IntPtr.Zero, lParam);
    // Sent straight to the list's `WndProc`; the call is synchronous, so the buffers are freed
    // only after it returns.
    typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new[] { message });
    Marshal.FreeHGlobal(lParam);
    Marshal.FreeHGlobal(text);
    Assert.Equal(new[] { "a.flv", "b.flv" }, titles());
    Assert.Equal("b.flv", form1.Text);
  }

  [Fact]
  public void openedListTakesItsOwnTitle() {
    start();
    list.openPlayList(file("l.asx", "<asx><title>My list</title><entry><ref href=\"" + file("a.flv") + "\"/></entry></asx>"));
    pump();
    // An ASX title names the list; an M3U is named after its file.
    Assert.Equal(" My list - プレイリスト (1)", list.Text);
    list.openPlayList(file("l.m3u", "a.flv"));
    pump();
    Assert.Equal(" l.m3u - プレイリスト (1)", list.Text);
  }

  [Fact]
  public void upperCaseAsxOpens() {
    start();
    // Upper-case tags open the same way as lower-case ones.
    list.openPlayList(file("l.asx", "<ASX version=\"3.0\"><TITLE>Upper</TITLE><ENTRY><TITLE>First</TITLE><REF HREF=\"" + file("a.flv") + "\"/></ENTRY></ASX>"));
    pump();
    Assert.Equal(new[] { "First" }, titles());
    Assert.Equal(" Upper - プレイリスト (1)", list.Text);
  }
}
