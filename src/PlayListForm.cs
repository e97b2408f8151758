/*
 * Manages a playlist window whose ListBox of numbered fileItem entries is the working copy of the
 * list and is mirrored into form1.playList after redraws and clears. Files, folders, dropped paths
 * and nested M3U or ASX lists all pass through addItem, which gives each entry a fresh number so
 * that form1.playListNoNow can follow the playing entry across sorts, deletions and drags, while
 * playItemCheck maps that number back to form1.playListNow. The selected indices are cached in
 * dragCollection by selectItemCheck, and the mouse, delete and drag-and-drop handlers all read
 * that cache, so it must be refreshed before they run. Saving writes M3U or ASX depending on
 * form1.playListFilter, which is 1, 2 or 3, and opening a list sets that value from what the list
 * contains.
 */
namespace Flavie {
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using System.Text;
  using System.IO;
  using System.Xml;
  using System.Collections;
  using System.Reflection;
  using System.Runtime.InteropServices;

  /// <summary>
  /// フォームクラス
  /// </summary>
  public class PlayListForm : System.Windows.Forms.Form {
    /// <summary>
    /// 追加ボタン
    /// </summary>
    private System.Windows.Forms.Button addButton;

    /// <summary>
    /// 再生ボタン
    /// </summary>
    private Button PlayButton;

    /// <summary>
    /// 削除ボタン
    /// </summary>
    private System.Windows.Forms.Button deleteButton;

    private System.ComponentModel.IContainer components = null;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem ToolStripMenuItemClose;
    private ToolStripMenuItem ToolStripMenuItemDelete;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem ToolStripMenuItemPlay;
    private ToolStripMenuItem ToolStripMenuItemPlayList;
    private ToolStripMenuItem ToolStripMenuItemOpen;
    private ToolStripMenuItem ToolStripMenuItemSave;
    private ToolStripMenuItem ToolStripMenuItemSaveNew;
    private ToolStripMenuItem ToolStripMenuItemAddFile;
    private ToolStripMenuItem ToolStripMenuItemAddFolder;

    /// <summary>
    /// すべて選択
    /// </summary>
    private ToolStripMenuItem ToolStripMenuItemAll;

    private ToolStripMenuItem ToolStripMenuItemCancel;
    public ToolStripMenuItem ToolStripMenuItemNew;
    private ToolStripSeparator toolStripSeparator5;
    private ToolStripSeparator toolStripSeparator3;
    /// <summary>
    /// メニューボタン
    /// </summary>
    private Button menuButton;

    /// <summary>
    /// 再生リストボックス
    /// </summary>
    public ListBox listBox1;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripMenuItem ToolStripMenuItemProperty;
    private ToolStripMenuItem ToolStripMenuItemSort;
    private ToolStripMenuItem ToolStripMenuItemFileSort;
    private ToolStripMenuItem ToolStripMenuItemPathSort;
    private ToolStripMenuItem ToolStripMenuItemReverseSort;
    private ToolStripSeparator toolStripSeparator7;
    private ToolStripMenuItem ToolStripMenuItemRandomSort;
    /// <summary>
    /// Next number handed out by addItem; it only grows until listStateSet finds the list empty and
    /// resets it, so duplicate paths still get distinct numbers.
    /// </summary>
    private int itemNo = 0;
    /// <summary>
    /// Indexed by form1.playListFilter - 1, so filters 1 and 2 both default to an m3u name and
    /// filter 3 to asx.
    /// </summary>
    private string[] formatEx = new string[] { "m3u", "m3u", "asx" };
    /// <summary>
    /// Point.Empty means no single left press is pending; a non-empty value is the press point that
    /// MouseUp and MouseMove compare against to tell a click from a drag.
    /// </summary>
    private Point dragBeginLocation = Point.Empty;
    /// <summary>
    /// Boxed int indices of the selected items in ascending order, filled by selectItemCheck; after
    /// a drop, listBox1_DragDrop overwrites element 0 with the drop index plus 1.
    /// </summary>
    private ArrayList dragCollection = new ArrayList();
    /// <summary>
    /// The fileItem objects taken out of the list while a drag is in progress, in their original
    /// order, so the drop handler or the restore step can insert them again.
    /// </summary>
    private ArrayList dragCollectionObject = new ArrayList();

    /// <summary>
    /// WM_COPYDATA メッセージ
    /// </summary>
    private const int WM_COPYDATA = 0x004A;

    /// <summary>
    /// メインフォーム
    /// </summary>
    public Form1 form1;

    /// <summary>
    /// ドラッグ中判定
    /// </summary>
    private bool dragFlag;

    #region 削除 

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.listBox1 = new System.Windows.Forms.ListBox();
      this.addButton = new System.Windows.Forms.Button();
      this.PlayButton = new System.Windows.Forms.Button();
      this.deleteButton = new System.Windows.Forms.Button();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.ToolStripMenuItemPlayList = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemSaveNew = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemPlay = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemAddFile = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemAddFolder = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemSort = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemFileSort = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemPathSort = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemReverseSort = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemRandomSort = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemAll = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemCancel = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemProperty = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemClose = new System.Windows.Forms.ToolStripMenuItem();
      this.menuButton = new System.Windows.Forms.Button();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // listBox1
      // 
      this.listBox1.AllowDrop = true;
      this.listBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right);
      this.listBox1.BackColor = System.Drawing.Color.Black;
      this.listBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.listBox1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.listBox1.ForeColor = System.Drawing.Color.Silver;
      this.listBox1.FormattingEnabled = true;
      this.listBox1.IntegralHeight = false;
      this.listBox1.ItemHeight = 20;
      this.listBox1.Location = new System.Drawing.Point(0, 0);
      this.listBox1.Margin = new System.Windows.Forms.Padding(0);
      this.listBox1.Name = "listBox1";
      this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.listBox1.Size = new System.Drawing.Size(324, 327);
      this.listBox1.TabIndex = 0;
      this.listBox1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listBox1_DragEnter);
      this.listBox1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBox1_DragDrop);
      this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
      this.listBox1.Resize += new System.EventHandler(this.listBox1_Resize);
      this.listBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseUp);
      this.listBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseMove);
      this.listBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseDown);
      this.listBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDown);
      // 
      // addButton
      // 
      this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.addButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(80)))));
      this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.addButton.ForeColor = System.Drawing.SystemColors.Control;
      this.addButton.Location = new System.Drawing.Point(159, 330);
      this.addButton.Name = "addButton";
      this.addButton.Size = new System.Drawing.Size(50, 23);
      this.addButton.TabIndex = 3;
      this.addButton.Text = "追加";
      this.addButton.UseVisualStyleBackColor = false;
      this.addButton.Click += new System.EventHandler(this.addButton_Click);
      this.addButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDown);
      // 
      // PlayButton
      // 
      this.PlayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.PlayButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(80)))));
      this.PlayButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.PlayButton.ForeColor = System.Drawing.SystemColors.Control;
      this.PlayButton.Location = new System.Drawing.Point(271, 330);
      this.PlayButton.Name = "PlayButton";
      this.PlayButton.Size = new System.Drawing.Size(50, 23);
      this.PlayButton.TabIndex = 5;
      this.PlayButton.Text = "再生";
      this.PlayButton.UseVisualStyleBackColor = false;
      this.PlayButton.Click += new System.EventHandler(this.PlayButton_Click);
      this.PlayButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDown);
      // 
      // deleteButton
      // 
      this.deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.deleteButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(80)))));
      this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.deleteButton.ForeColor = System.Drawing.SystemColors.Control;
      this.deleteButton.Location = new System.Drawing.Point(215, 330);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Size = new System.Drawing.Size(50, 23);
      this.deleteButton.TabIndex = 4;
      this.deleteButton.Text = "削除";
      this.deleteButton.UseVisualStyleBackColor = false;
      this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      this.deleteButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDown);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemPlayList,
            this.toolStripSeparator1,
            this.ToolStripMenuItemPlay,
            this.ToolStripMenuItemDelete,
            this.toolStripSeparator2,
            this.ToolStripMenuItemAddFile,
            this.ToolStripMenuItemAddFolder,
            this.ToolStripMenuItemSort,
            this.toolStripSeparator3,
            this.ToolStripMenuItemAll,
            this.ToolStripMenuItemCancel,
            this.toolStripSeparator4,
            this.ToolStripMenuItemProperty,
            this.toolStripSeparator6,
            this.ToolStripMenuItemClose});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(182, 254);
      // 
      // ToolStripMenuItemPlayList
      // 
      this.ToolStripMenuItemPlayList.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemNew,
            this.ToolStripMenuItemOpen,
            this.toolStripSeparator5,
            this.ToolStripMenuItemSave,
            this.ToolStripMenuItemSaveNew});
      this.ToolStripMenuItemPlayList.Name = "ToolStripMenuItemPlayList";
      this.ToolStripMenuItemPlayList.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemPlayList.Text = "リストファイル(&L)";
      // 
      // ToolStripMenuItemNew
      // 
      this.ToolStripMenuItemNew.Name = "ToolStripMenuItemNew";
      this.ToolStripMenuItemNew.ShortcutKeyDisplayString = "";
      this.ToolStripMenuItemNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemNew.Size = new System.Drawing.Size(247, 22);
      this.ToolStripMenuItemNew.Text = "新規作成(&N)";
      this.ToolStripMenuItemNew.Click += new System.EventHandler(this.ToolStripMenuItemNew_Click);
      // 
      // ToolStripMenuItemOpen
      // 
      this.ToolStripMenuItemOpen.Name = "ToolStripMenuItemOpen";
      this.ToolStripMenuItemOpen.ShortcutKeyDisplayString = "";
      this.ToolStripMenuItemOpen.ShortcutKeys = System.Windows.Forms.Keys.F1;
      this.ToolStripMenuItemOpen.Size = new System.Drawing.Size(247, 22);
      this.ToolStripMenuItemOpen.Text = "開く(&O)...";
      this.ToolStripMenuItemOpen.Click += new System.EventHandler(this.ToolStripMenuItemOpen_Click);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(244, 6);
      // 
      // ToolStripMenuItemSave
      // 
      this.ToolStripMenuItemSave.Name = "ToolStripMenuItemSave";
      this.ToolStripMenuItemSave.ShortcutKeyDisplayString = "";
      this.ToolStripMenuItemSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemSave.Size = new System.Drawing.Size(247, 22);
      this.ToolStripMenuItemSave.Text = "上書き保存(&S)";
      this.ToolStripMenuItemSave.Click += new System.EventHandler(this.ToolStripMenuItemSave_Click);
      // 
      // ToolStripMenuItemSaveNew
      // 
      this.ToolStripMenuItemSaveNew.Name = "ToolStripMenuItemSaveNew";
      this.ToolStripMenuItemSaveNew.ShortcutKeyDisplayString = "";
      this.ToolStripMenuItemSaveNew.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Shift)
              | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemSaveNew.Size = new System.Drawing.Size(247, 22);
      this.ToolStripMenuItemSaveNew.Text = "名前を付けて保存(&A)...";
      this.ToolStripMenuItemSaveNew.Click += new System.EventHandler(this.ToolStripMenuItemSaveNew_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(178, 6);
      // 
      // ToolStripMenuItemPlay
      // 
      this.ToolStripMenuItemPlay.Name = "ToolStripMenuItemPlay";
      this.ToolStripMenuItemPlay.ShortcutKeyDisplayString = "Enter";
      this.ToolStripMenuItemPlay.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemPlay.Text = "再生(&P)";
      this.ToolStripMenuItemPlay.Click += new System.EventHandler(this.ToolStripMenuItemPlay_Click);
      // 
      // ToolStripMenuItemDelete
      // 
      this.ToolStripMenuItemDelete.Enabled = false;
      this.ToolStripMenuItemDelete.Name = "ToolStripMenuItemDelete";
      this.ToolStripMenuItemDelete.ShortcutKeyDisplayString = "Delete";
      this.ToolStripMenuItemDelete.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Delete)));
      this.ToolStripMenuItemDelete.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemDelete.Text = "削除(&L)";
      this.ToolStripMenuItemDelete.Click += new System.EventHandler(this.ToolStripMenuItemDelete_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(178, 6);
      // 
      // ToolStripMenuItemAddFile
      // 
      this.ToolStripMenuItemAddFile.Name = "ToolStripMenuItemAddFile";
      this.ToolStripMenuItemAddFile.ShortcutKeys = System.Windows.Forms.Keys.F2;
      this.ToolStripMenuItemAddFile.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemAddFile.Text = "ファイルの追加(&A)...";
      this.ToolStripMenuItemAddFile.Click += new System.EventHandler(this.ToolStripMenuItemAddFile_Click);
      // 
      // ToolStripMenuItemAddFolder
      // 
      this.ToolStripMenuItemAddFolder.Name = "ToolStripMenuItemAddFolder";
      this.ToolStripMenuItemAddFolder.ShortcutKeys = System.Windows.Forms.Keys.F3;
      this.ToolStripMenuItemAddFolder.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemAddFolder.Text = "フォルダの追加(&A)...";
      this.ToolStripMenuItemAddFolder.Click += new System.EventHandler(this.ToolStripMenuItemAddFolder_Click);
      // 
      // ToolStripMenuItemSort
      // 
      this.ToolStripMenuItemSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemFileSort,
            this.ToolStripMenuItemPathSort,
            this.toolStripSeparator7,
            this.ToolStripMenuItemReverseSort,
            this.ToolStripMenuItemRandomSort});
      this.ToolStripMenuItemSort.Enabled = false;
      this.ToolStripMenuItemSort.Name = "ToolStripMenuItemSort";
      this.ToolStripMenuItemSort.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemSort.Text = "ソート(&S)";
      // 
      // ToolStripMenuItemFileSort
      // 
      this.ToolStripMenuItemFileSort.Name = "ToolStripMenuItemFileSort";
      this.ToolStripMenuItemFileSort.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemFileSort.Size = new System.Drawing.Size(232, 22);
      this.ToolStripMenuItemFileSort.Text = "ファイル名でソート(&F)";
      this.ToolStripMenuItemFileSort.Click += new System.EventHandler(this.ToolStripMenuItemFileSort_Click);
      // 
      // ToolStripMenuItemPathSort
      // 
      this.ToolStripMenuItemPathSort.Name = "ToolStripMenuItemPathSort";
      this.ToolStripMenuItemPathSort.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemPathSort.Size = new System.Drawing.Size(232, 22);
      this.ToolStripMenuItemPathSort.Text = "パスとファイル名でソート(&P)";
      this.ToolStripMenuItemPathSort.Click += new System.EventHandler(this.ToolStripMenuItemPathSort_Click);
      // 
      // toolStripSeparator7
      // 
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.Size = new System.Drawing.Size(229, 6);
      // 
      // ToolStripMenuItemReverseSort
      // 
      this.ToolStripMenuItemReverseSort.Name = "ToolStripMenuItemReverseSort";
      this.ToolStripMenuItemReverseSort.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemReverseSort.Size = new System.Drawing.Size(232, 22);
      this.ToolStripMenuItemReverseSort.Text = "逆順に並び替え(&E)";
      this.ToolStripMenuItemReverseSort.Click += new System.EventHandler(this.ToolStripMenuItemReverseSort_Click);
      // 
      // ToolStripMenuItemRandomSort
      // 
      this.ToolStripMenuItemRandomSort.Name = "ToolStripMenuItemRandomSort";
      this.ToolStripMenuItemRandomSort.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemRandomSort.Size = new System.Drawing.Size(232, 22);
      this.ToolStripMenuItemRandomSort.Text = "ランダムに並び替え(&R)";
      this.ToolStripMenuItemRandomSort.Click += new System.EventHandler(this.ToolStripMenuItemRandomSort_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(178, 6);
      // 
      // ToolStripMenuItemAll
      // 
      this.ToolStripMenuItemAll.Name = "ToolStripMenuItemAll";
      this.ToolStripMenuItemAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemAll.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemAll.Text = "すべて選択(&A)";
      this.ToolStripMenuItemAll.Click += new System.EventHandler(this.ToolStripMenuItemAll_Click);
      // 
      // ToolStripMenuItemCancel
      // 
      this.ToolStripMenuItemCancel.Enabled = false;
      this.ToolStripMenuItemCancel.Name = "ToolStripMenuItemCancel";
      this.ToolStripMenuItemCancel.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control)));
      this.ToolStripMenuItemCancel.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemCancel.Text = "選択を解除(&C)";
      this.ToolStripMenuItemCancel.Click += new System.EventHandler(this.ToolStripMenuItemCancel_Click);
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(178, 6);
      // 
      // ToolStripMenuItemProperty
      // 
      this.ToolStripMenuItemProperty.Enabled = false;
      this.ToolStripMenuItemProperty.Name = "ToolStripMenuItemProperty";
      this.ToolStripMenuItemProperty.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemProperty.Text = "プロパティ(&R)";
      this.ToolStripMenuItemProperty.Click += new System.EventHandler(this.ToolStripMenuItemProperty_Click);
      // 
      // toolStripSeparator6
      // 
      this.toolStripSeparator6.Name = "toolStripSeparator6";
      this.toolStripSeparator6.Size = new System.Drawing.Size(178, 6);
      // 
      // ToolStripMenuItemClose
      // 
      this.ToolStripMenuItemClose.Name = "ToolStripMenuItemClose";
      this.ToolStripMenuItemClose.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)));
      this.ToolStripMenuItemClose.Size = new System.Drawing.Size(181, 22);
      this.ToolStripMenuItemClose.Text = "閉じる(&X)";
      this.ToolStripMenuItemClose.Click += new System.EventHandler(this.ToolStripMenuItemClose_Click);
      // 
      // menuButton
      // 
      this.menuButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.menuButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(80)))));
      this.menuButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.menuButton.ForeColor = System.Drawing.SystemColors.Control;
      this.menuButton.Location = new System.Drawing.Point(3, 330);
      this.menuButton.Name = "menuButton";
      this.menuButton.Size = new System.Drawing.Size(60, 23);
      this.menuButton.TabIndex = 1;
      this.menuButton.Text = "メニュー";
      this.menuButton.UseVisualStyleBackColor = false;
      this.menuButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.menuButton_MouseDown);
      this.menuButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDown);
      // 
      // PlayListForm
      // 
      this.AllowDrop = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
      this.ClientSize = new System.Drawing.Size(324, 355);
      this.ContextMenuStrip = this.contextMenuStrip1;
      this.Controls.Add(this.menuButton);
      this.Controls.Add(this.deleteButton);
      this.Controls.Add(this.addButton);
      this.Controls.Add(this.PlayButton);
      this.Controls.Add(this.listBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Name = "PlayListForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = " 名称未設定 - プレイリスト (0)";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PlayListForm_FormClosed);
      this.DoubleClick += new System.EventHandler(this.PlayListForm_DoubleClick);
      this.Load += new System.EventHandler(this.PlayListForm_Load);
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
    #endregion
    /// <summary>
    /// フォームの初期化
    /// </summary>
    public PlayListForm() {
      InitializeComponent();
    }

    /// <summary>
    /// フォームロード時の処理
    /// </summary>
    private void PlayListForm_Load(object sender, EventArgs e) {
      // 常に手前の表示
      this.TopMost = form1.TopMost;

      // 各フォームの表示場所・大きさを復元
      if (form1.playListRectangle != Rectangle.Empty)
        this.Bounds = form1.playListRectangle;

      listBox1.BeginUpdate();
      // New numbers are issued here, so the playing entry has to be found again by its index
      // rather than by its old number.
      foreach (playListItem plItem in form1.playList) {
        addItem(plItem.title, plItem.filePath);
      }
      // Once the items exist, form1.playListNow is translated into the new number of that row; an
      // out-of-range index leaves playListNoNow unchanged.
      listBox1.EndUpdate();

      // 再生ファイル復元
      if (form1.playListNow >= 0 && form1.playListNow < listBox1.Items.Count)
        form1.playListNoNow = ((fileItem)listBox1.Items[form1.playListNow]).no;

      // ボタン状態設定
      selectItemCheck();
    }

    /// <summary>
    /// ダブルクリック時の処理
    /// </summary>
    private void PlayListForm_DoubleClick(object sender, EventArgs e) {
      addFile();
    }

    /// <summary>
    /// メニューボタン押下時の処理
    /// </summary>
    private void menuButton_MouseDown(object sender, MouseEventArgs e) {
      // Opens the shared context menu at the pointer and focuses it so it can be driven from the
      // keyboard.
      contextMenuStrip1.Show(Control.MousePosition);
      contextMenuStrip1.Focus();
    }

    /// <summary>
    /// 追加ボタン押下時の処理
    /// </summary>
    private void addButton_Click(object sender, EventArgs e) {
      addFile();
    }

    /// <summary>
    /// 削除ボタン押下時の処理
    /// </summary>
    private void deleteButton_Click(object sender, EventArgs e) {
      deleteItem();
    }

    /// <summary>
    /// 再生ボタン押下時の処理
    /// </summary>
    private void PlayButton_Click(object sender, EventArgs e) {
      playSelectItem();
    }

    /// <summary>
    /// 再生選択時の処理
    /// </summary>
    private void ToolStripMenuItemPlay_Click(object sender, EventArgs e) {
      playSelectItem();
    }

    /// <summary>
    /// 削除選択時の処理
    /// </summary>
    private void ToolStripMenuItemDelete_Click(object sender, EventArgs e) {
      deleteItem();
    }

    /// <summary>
    /// すべて選択選択時の処理
    /// </summary>
    private void ToolStripMenuItemAll_Click(object sender, EventArgs e) {
      // Selects each row one by one, then selectItemCheck disables this item and refreshes
      // dragCollection.
      int count = listBox1.Items.Count;
      for (int i = 0; i < count; i++)
        listBox1.SetSelected(i, true);
      selectItemCheck();
    }

    /// <summary>
    /// 選択を解除選択時の処理
    /// </summary>
    private void ToolStripMenuItemCancel_Click(object sender, EventArgs e) {
      // Deselecting SelectedIndices[0] each time works because the collection shrinks with every
      // call; the count taken beforehand is the number of passes. With rows 2 and 5 selected, the
      // first pass clears 2 and the second clears 5.
      int count = listBox1.SelectedItems.Count;
      for (int i = 0; i < count; i++)
        listBox1.SetSelected(listBox1.SelectedIndices[0], false);
      selectItemCheck();
    }

    /// <summary>
    /// コンテキストメニューファイルの追加選択時の処理
    /// </summary>
    private void ToolStripMenuItemAddFile_Click(object sender, EventArgs e) {
      addFile();
    }

    /// <summary>
    /// フォルダの追加選択時の処理
    /// </summary>
    private void ToolStripMenuItemAddFolder_Click(object sender, EventArgs e) {
      addFolder();
    }

    /// <summary>
    /// 閉じる選択時の処理
    /// </summary>
    private void ToolStripMenuItemClose_Click(object sender, EventArgs e) {
      // Close raises FormClosed, which stores the window bounds, before the form is disposed.
      this.Close();
      this.Dispose();
    }

    /// <summary>
    /// 新規作成選択時の処理
    /// </summary>
    private void ToolStripMenuItemNew_Click(object sender, EventArgs e) {
      // The path and title are cleared after the list is emptied, and listStateSet is then called
      // directly so form1.playList and the title bar reflect the empty list.
      newPlayList();
      form1.playListFilePath = form1.playListTitle = string.Empty;
      listStateSet();
    }

    /// <summary>
    /// 新規作成
    /// </summary>
    public void newPlayList() {
      // RemoveAt(0) is repeated count times to empty the box. With no items, playItemCheck then
      // sets playListNow to 0 and playListNoNow to -1.
      int count = listBox1.Items.Count;
      for (int i = 0; i < count; i++)
        listBox1.Items.RemoveAt(0);
      // ボタン状態設定
      playItemCheck();
      selectItemCheck();
    }

    /// <summary>
    /// 開く選択時の処理
    /// </summary>
    private void ToolStripMenuItemOpen_Click(object sender, EventArgs e) {
      open();
    }

    /// <summary>
    /// 開く
    /// </summary>
    private void open() {
      using (OpenFileDialog dialog = new OpenFileDialog()) {

        // Starts in the folder of the last opened or saved list once one has been recorded.
        if (form1.playListDirectory != "") {
          dialog.InitialDirectory = form1.playListDirectory;
        }

        dialog.Filter = "プレイリスト (*.m3u;*.asx)|*.m3u;*.asx" +
                        "|M3Uファイル (*.m3u)|*.m3u" +
                        "|ASXファイル (*.asx)|*.asx";
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog() == DialogResult.OK) {
          openPlayList(dialog.FileName);
        }
      }
    }

    /// <summary>
    /// openコマンドによるプレイリストの開く
    /// </summary>
    public void openPlayList(string filePath) {
      // Clears the current list and loads the file with newFlag true, so the save format is taken
      // from this file. The path is stored as a side effect inside the argument.
      listBox1.BeginUpdate();
      newPlayList();
      form1.playListTitle = addPlayList(form1.playListFilePath = filePath, true);
      listBox1.EndUpdate();
      // An empty result causes no item drawing, so the form1 list and the title are updated
      // explicitly here.
      if (listBox1.Items.Count == 0) listStateSet();
    }

    /// <summary>
    /// プレイリスト追加
    /// </summary>
    private string addPlayList(string filePath, bool newFlag) {

      // A missing file adds nothing and gives an empty title; openPlayList then falls back to the
      // "untitled" text in titleSet.
      if (!File.Exists(filePath))
        return string.Empty;

      bool itemFlag = false;
      string title = string.Empty;
      string itemFilePath = string.Empty;
      string listTitle = string.Empty;

      // Get Extension
      string pathExtension = Path.GetExtension(filePath);

      // m3u
      if (string.Compare(pathExtension, ".m3u", true) == 0) {
        bool relativeFlag = false;
        // Base for resolving each line, so relative entries are taken from the folder of the list
        // file itself.
        Uri baseUri = new Uri(filePath);
        // Lines are read as Shift_JIS, the same encoding save uses for M3U output.
        string[] contents = File.ReadAllLines(filePath, Encoding.GetEncoding("shift_jis"));
        foreach (string content in contents) {
          // 拡張M3Uの「#」で始まる行は項目ではない
          if (content == "" || content.StartsWith("#")) {
            continue;
          }
          // Absolute lines resolve to themselves; relative lines are joined with the folder of the
          // list. Only files that exist are kept.
          string item = new Uri(baseUri, content).LocalPath;
          if (File.Exists(item)) {

            // Get Extension
            string itemExtension = Path.GetExtension(item);

            // A nested list is expanded in place with newFlag false, so it neither changes the
            // save format nor the returned title.
            if (string.Compare(itemExtension, ".m3u", true) == 0 ||
                string.Compare(itemExtension, ".asx", true) == 0)
              addPlayList(item, false);
            else
              addItem(Path.GetFileName(item), item);
            // A line that differs from its resolved path was relative. In C:\v\list.m3u, the line
            // a.flv resolves to C:\v\a.flv, which sets the flag.
            if (item != content) relativeFlag = true;
          }
        }
        // Maps the contents to the save dialog's filter index: any relative line gives 1 (relative
        // M3U), otherwise 2 (absolute M3U).
        if (newFlag)
          form1.playListFilter = 1 + (relativeFlag ? 0 : 1);
      }
      // ASX
      else {

        string itemName = string.Empty;
        XmlTextReader reader = new XmlTextReader(filePath);
        // With no resolver, external DTDs and entities are not fetched while reading.
        reader.XmlResolver = null;

        try {

          // 順にノードの形式に応じて処理
          while (reader.Read()) {
            switch (reader.NodeType) {

              // 要素の場合
              case XmlNodeType.Element:
                // The name stays set until the next start element, so the Text case below
                // attributes text to the most recently opened element.
                itemName = reader.Name;

                // Element and attribute names (title, href) are matched case-insensitively.
                if (string.Compare(itemName, "entry", true) == 0) {
                  title = string.Empty;
                  itemFilePath = string.Empty;
                  itemFlag = true;
                }
                else if (itemFlag && string.Compare(itemName, "ref", true) == 0) {
                  if (reader.HasAttributes) {
                    string href = getAttribute(reader, "href");
                    if (href != null)
                      itemFilePath = href;
                  }
                }
                else if (!itemFlag && string.Compare(itemName, "entryref", true) == 0) {
                  // An entryref outside an entry loads another list, relative to this list's
                  // folder, with newFlag false.
                  if (reader.HasAttributes) {
                    string href = getAttribute(reader, "href");
                    // 相対パスはリストのフォルダから
                    if (href != null)
                      addPlayList(Path.Combine(Path.GetDirectoryName(filePath), href), false);
                  }
                }
                break;

              // 終端要素の場合
              case XmlNodeType.EndElement:

                // The item is added only when the entry closes and a path was found. ASX paths are
                // not checked for existence, unlike the M3U branch.
                if (string.Compare(reader.Name, "entry", true) == 0) {
                  if (itemFlag && itemFilePath != string.Empty) {
                    // Without a title element, the display text falls back to the file name of the
                    // path.
                    if (title == string.Empty)
                      title = Path.GetFileName(itemFilePath);
                    addItem(title, itemFilePath);
                  }
                  itemFlag = false;
                }
                break;

              // テキストノードの場合
              case XmlNodeType.Text:
                // 要素値
                string val = reader.Value.Trim();
                // Title text inside an entry names that item; outside any entry it names the whole
                // list.
                switch (itemName.ToLower()) {
                  case "title":
                    if (itemFlag)
                      title = val;
                    else
                      listTitle = val;
                    break;
                }
                break;

              // 属性の場合
              case XmlNodeType.Attribute:
                break;
            }
          }
        }
        catch (XmlException e) {
          // Only XmlException is handled here; items added before the error stay in the list, and
          // the empty return value makes the title fall back to "untitled".
          MessageBox.Show("リストの構造が正しくありません。\n\n" + e.Message, "展開失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
          reader.Close();
          return string.Empty;
        }

        reader.Close();

        // Any ASX file that is opened directly sets the save format to filter 3.
        if (newFlag) form1.playListFilter = 3;
      }

      // 再生リストから再生中のファイルを検索
      playItemCheck();

      // 現在のフォルダ名を記録
      form1.playListDirectory = Path.GetDirectoryName(filePath);

      // タイトル未設定ならファイル名をタイトルに
      if (listTitle == string.Empty)
        listTitle = Path.GetFileName(filePath);

      return listTitle;
    }

    /// <summary>
    /// 大文字小文字を区別せずに属性値を取得
    /// </summary>
    private static string getAttribute(XmlReader reader, string name) {
      // Walks every attribute and keeps the last one whose name matches case-insensitively; the
      // result is null if none matches.
      string value = null;
      while (reader.MoveToNextAttribute()) {
        if (string.Compare(reader.Name, name, true) == 0)
          value = reader.Value;
      }
      // Returns the reader to the element so the next Read continues from there rather than from
      // an attribute.
      reader.MoveToElement();
      return value;
    }

    /// <summary>
    /// 上書き保存選択時の処理
    /// </summary>
    private void ToolStripMenuItemSave_Click(object sender, EventArgs e) {
      overWriteSave();
    }

    /// <summary>
    /// 上書き保存
    /// </summary>
    private void overWriteSave() {
      // A list that has never been saved or opened has no path, so it goes through the Save As
      // dialog.
      if (form1.playListFilePath == string.Empty)
        newNameSave();
      else
        save(form1.playListFilePath, false);
    }

    /// <summary>
    /// 名前を付けて保存選択時の処理
    /// </summary>
    private void ToolStripMenuItemSaveNew_Click(object sender, EventArgs e) {
      newNameSave();
    }

    /// <summary>
    /// 名前を付けて保存
    /// </summary>
    private void newNameSave() {
      SaveFileDialog dialog = new SaveFileDialog();

      if (form1.playListDirectory != string.Empty)
        dialog.InitialDirectory = form1.playListDirectory;
      // For an unsaved list the suggested name uses the extension that matches the current format,
      // for example filter 3 gives an .asx name.
      if (form1.playListFilePath == string.Empty)
        dialog.FileName = "名称未設定." + formatEx[form1.playListFilter - 1];
      else
        dialog.FileName = form1.playListFilePath;
      dialog.Filter = "相対パス M3Uファイル (*.m3u)|*.m3u" +
                      "|絶対パス M3Uファイル (*.m3u)|*.m3u" +
                      "|ASXファイル (*.asx)|*.asx";
      // Dialog filter indices are 1-based in the same order as playListFilter: relative M3U,
      // absolute M3U, ASX.
      dialog.FilterIndex = form1.playListFilter;
      dialog.Title = "名前を付けて保存";
      dialog.RestoreDirectory = true;
      dialog.AddExtension = true;
      if (dialog.ShowDialog() == DialogResult.OK) {
        // The format chosen in the dialog decides how the file is written, whatever extension the
        // name ends with.
        form1.playListFilter = dialog.FilterIndex;
        save(dialog.FileName, true);
      }
    }

    /// <summary>
    /// 指定ファイルへ上書き保存
    /// </summary>
    private void save(string filePath, bool newFlag) {

      // 保存先のフォルダ名を取得
      string directoryName = Path.GetDirectoryName(filePath);

      // タイトルの設定
      if (newFlag || form1.playListTitle == string.Empty)
        form1.playListTitle = Path.GetFileName(filePath);

      // Any write failure is reported in a dialog, and the recorded path, folder and title bar are
      // then left unchanged.
      try {
        // m3u
        if (form1.playListFilter <= 2) {
          using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.GetEncoding("shift_jis"))) {
            // The base URI ends in a separator so MakeRelativeUri treats it as a folder rather
            // than as a file within the parent folder.
            if (form1.playListFilter == 1) {
              // 相対パス
              Uri baseUri = new Uri(directoryName + Path.DirectorySeparatorChar);
              foreach (fileItem fItem in listBox1.Items) {
                // 相対にできないファイルは絶対パスで。「+」は空白にしない
                Uri relativeUri = baseUri.MakeRelativeUri(new Uri(fItem.filePath));
                // For folder C:\m and file C:\m\v\a b.flv the relative URI is v/a%20b.flv, which
                // is written as v\a b.flv. A path on another drive stays absolute, so the full
                // path is written.
                writer.WriteLine(relativeUri.IsAbsoluteUri ? fItem.filePath : Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', '\\'));
              }
            }
            else {
              // 絶対パス
              foreach (fileItem fItem in listBox1.Items) {
                writer.WriteLine(fItem.filePath);
              }
            }
            writer.Close();
          }
        }
        // asx
        else {

          // Writes an asx root with version 3.0, the list title, and for each item an entry
          // holding its title and a ref href with the absolute path, in UTF-8.
          using (XmlTextWriter writer = new XmlTextWriter(filePath, System.Text.Encoding.UTF8)) {
            writer.Formatting = Formatting.Indented;
            writer.WriteStartElement("asx");
            writer.WriteAttributeString("version", "3.0");
            writer.WriteElementString("title", form1.playListTitle);
            foreach (fileItem fItem in listBox1.Items) {
              writer.WriteStartElement("entry");
              writer.WriteElementString("title", fItem.title);
              writer.WriteStartElement("ref");
              writer.WriteAttributeString("href", fItem.filePath);
              writer.WriteEndElement();
              writer.WriteEndElement();
            }
            writer.Flush();
            writer.Close();
          }
        }
      }
      catch (Exception e) {
        // Returning here skips recording the path and folder below, so a later overwrite save
        // still targets the previous file.
        MessageBox.Show(e.Message, "書き込みエラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // 保存先のファイル名とフォルダ名を記録
      form1.playListFilePath = filePath;
      // After a successful write the file becomes the overwrite target, and its folder becomes the
      // starting folder for the dialogs.
      form1.playListDirectory = directoryName;
      titleSet();
    }

    /// <summary>
    /// ファイル名でソート選択時の処理
    /// </summary>
    private void ToolStripMenuItemFileSort_Click(object sender, EventArgs e) {
      sort(SortComparer.SortKey.fileName);
    }

    /// <summary>
    /// パスとファイル名でソート選択時の処理
    /// </summary>
    private void ToolStripMenuItemPathSort_Click(object sender, EventArgs e) {
      sort(SortComparer.SortKey.filePath);
    }

    /// <summary>
    /// 逆順に並び変え選択時の処理
    /// </summary>
    private void ToolStripMenuItemReverseSort_Click(object sender, EventArgs e) {
      sort(SortComparer.SortKey.reverse);
    }

    /// <summary>
    /// ランダムに並び替え
    /// </summary>
    private void ToolStripMenuItemRandomSort_Click(object sender, EventArgs e) {
      randomSort();
    }

    /// <summary>
    /// ランダムに並び替え
    /// </summary>
    private void randomSort() {
      sort(SortComparer.SortKey.random);
    }

    /// <summary>
    /// 並び変え
    /// </summary>
    private void sort(SortComparer.SortKey key) {
      // Items are collected into a separate list, cleared from the box and added back in their new
      // order; the numbers stay with the items, so the playing one is found again afterwards.
      ArrayList items = new ArrayList();
      listBox1.BeginUpdate();
      // Draws items without replacement. Each pass takes a random index among the count - i rows
      // left and removes it, so the box is already empty when the loop ends.
      if (key == SortComparer.SortKey.random) {
        int count = listBox1.Items.Count;
        Random rnd = new Random();
        for (int i = 0; i < count; i++) {
          int index = rnd.Next(count - i);
          items.Add(listBox1.Items[index]);
          listBox1.Items.RemoveAt(index);
        }
      }
      else {
        foreach (fileItem fItem in listBox1.Items) {
          items.Add(fItem);
        }
        // Reversal needs no comparer; SortComparer is used only for the file name and full path
        // keys.
        if (key == SortComparer.SortKey.reverse)
          items.Reverse();
        else
          items.Sort(new SortComparer(key));

        // Clears the box by repeating RemoveAt(0), as in newPlayList.
        int count = listBox1.Items.Count;
        for (int i = 0; i < count; i++)
          listBox1.Items.RemoveAt(0);
      }

      foreach (fileItem fItem in items) {
        listBox1.Items.Add(fItem);
      }
      listBox1.EndUpdate();
      // Indices have moved, so playListNow is found again from the playing item's number.
      playItemCheck();
    }

    /// <summary>
    /// プロパティ選択時の処理
    /// </summary>
    private void ToolStripMenuItemProperty_Click(object sender, EventArgs e) {
      // Only the first selected item is passed, together with this form.
      if (listBox1.SelectedItems.Count > 0)
        form1.property(((fileItem)listBox1.SelectedItems[0]).filePath, this);
    }

    /// <summary>
    /// ファイルの追加
    /// </summary>
    public void addFiles(string[] files) {
      // リストの再描画を停止
      listBox1.BeginUpdate();

      // Each path can be a folder, a playlist or a plain file; a plain file is added without
      // checking that it exists or what its extension is.
      foreach (string item in files) {

        // フォルダなら
        if (Directory.Exists(item)) {
          // GetFiles searches the folder's top level only; flv files come first, then each H.264
          // extension as a group.
          foreach (string fPath in Directory.GetFiles(item, "*.flv"))
            addItem(Path.GetFileName(fPath), fPath);
          // The extra containers are scanned only while the main form's H.264 menu item is
          // checked.
          if (form1.ToolStripMenuItemH264.Checked) {
            foreach (string fPath in Directory.GetFiles(item, "*.mp4"))
              addItem(Path.GetFileName(fPath), fPath);
            foreach (string fPath in Directory.GetFiles(item, "*.m4v"))
              addItem(Path.GetFileName(fPath), fPath);
            foreach (string fPath in Directory.GetFiles(item, "*.mov"))
              addItem(Path.GetFileName(fPath), fPath);
          }
        }
        else {
          // m3u
          if (string.Compare(Path.GetExtension(item), ".m3u", true) == 0 ||
              string.Compare(Path.GetExtension(item), ".asx", true) == 0)
            addPlayList(item, false);
          // ファイル
          else
            addItem(Path.GetFileName(item), item);
        }
      }

      // リストの再描画を再開
      listBox1.EndUpdate();

      // ボタン状態設定
      playItemCheck();
    }

    /// <summary>
    /// ファイルの追加
    /// </summary>
    private void addFile() {
      using (OpenFileDialog dialog = new OpenFileDialog()) {

        if (form1.openDirectory != "") {
          dialog.InitialDirectory = form1.openDirectory;
        }

        dialog.Filter = "再生可能なファイル " +
                           "(*.flv;*.mp4;*.m4v;*.mov;*.m3u;*.asx)|*.flv;*.mp4;*.m4v;*.mov;*.m3u;*.asx" +
                        "|Flash Video (*.flv)|*.flv" +
                        "|MP4ファイル (*.mp4;*.m4v)|*.mp4;*.m4v" +
                        "|MOVファイル (*.mov)|*.mov" +
                        "|M3Uファイル (*.m3u)|*.m3u" +
                        "|ASXファイル (*.asx)|*.asx" +
                        "|All files (*.*)|*.*";
        dialog.Multiselect = true;
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog() == DialogResult.OK &&
            dialog.FileNames.Length > 0) {
          // Playlists chosen here are expanded into the current list rather than replacing it.
          addFiles(dialog.FileNames);
          // The folder of the last chosen file becomes the starting folder for the next add.
          form1.openDirectory = Path.GetDirectoryName(dialog.FileNames[dialog.FileNames.Length - 1]);
        }
      }
    }

    /// <summary>
    /// フルダの追加
    /// </summary>
    private void addFolder() {
      FolderBrowserDialog dialog = new FolderBrowserDialog();
      dialog.SelectedPath = form1.openDirectory;
      dialog.Description = "追加するフォルダを選択してください";
      if (dialog.ShowDialog() == DialogResult.OK) {
        // リストの再描画を停止
        listBox1.BeginUpdate();

        foreach (string fPath in Directory.GetFiles(dialog.SelectedPath, "*.flv"))
          addItem(Path.GetFileName(fPath), fPath);
        if (form1.ToolStripMenuItemH264.Checked) {
          foreach (string fPath in Directory.GetFiles(dialog.SelectedPath, "*.mp4"))
            addItem(Path.GetFileName(fPath), fPath);
          foreach (string fPath in Directory.GetFiles(dialog.SelectedPath, "*.m4v"))
            addItem(Path.GetFileName(fPath), fPath);
          foreach (string fPath in Directory.GetFiles(dialog.SelectedPath, "*.mov"))
            addItem(Path.GetFileName(fPath), fPath);
        }

        // リストの再描画を再開
        listBox1.EndUpdate();

        // ボタン状態設定
        playItemCheck();

        form1.openDirectory = dialog.SelectedPath;
      }
    }

    /// <summary>
    /// アイテムの追加
    /// </summary>
    private void addItem(string title, string filePath) {
      // The post-increment gives each new entry the next unused number.
      listBox1.Items.Add(new fileItem(itemNo++, title, filePath));
    }

    /// <summary>
    /// アイテムの削除
    /// </summary>
    private void deleteItem() {
      if (listBox1.SelectedItems.Count > 0) {
        // Refreshes dragCollection from the current selection before it is used as the list of
        // indices to remove.
        selectItemCheck();
        int removedCount = 0;
        listBox1.BeginUpdate();
        foreach (int index in dragCollection) {
          // dragCollection holds ascending indices taken before any removal, and each RemoveAt
          // shifts later items up by one, so the offset removedCount subtracts the number already
          // removed. Example: removing 1, 3 and 4 removes at 1, then 2, then 2.
          listBox1.Items.RemoveAt(index - removedCount++);
        }

        if (listBox1.Items.Count > 0) {
          // Selects the row that now sits where the first removed item was, clamped to the end.
          // With 5 rows and rows 3 and 4 deleted, 3 rows remain and index min(2, 3) = 2 is
          // selected.
          int index = Math.Min(listBox1.Items.Count - 1, Math.Max(0, (int)dragCollection[0]));
          listBox1.SetSelected(index, true);
        }
        else {
          listBox1.Focus();
          // No DrawItem follows for an empty list, so the form1 copy and the title are refreshed
          // here.
          listStateSet();
        }
        listBox1.EndUpdate();

        // ボタン状態設定
        selectItemCheck();
        playItemCheck();
      }
    }

    /// <summary>
    /// 指定アイテムの再生
    /// </summary>
    public void playItem(int index) {
      if (listBox1.Items.Count > 0) {
        // Indices wrap around, so a caller can step to index - 1 or index + 1 freely. With 5
        // items, -1 plays row 4 and 5 plays row 0.
        if (index < 0) {
          index = listBox1.Items.Count - 1;
        }
        else if (listBox1.Items.Count <= index) {
          index = 0;
        }
        // Reassigns the previously playing row's own selection state, so the row is redrawn
        // without its playing highlight.
        if (form1.playListNow >= 0 && form1.playListNow < listBox1.Items.Count)
          listBox1.SetSelected(form1.playListNow, listBox1.GetSelected(form1.playListNow));
        // Reassigning an item's current selection state leaves the selection as it is; Windows
        // then redraws the row, Mono does not, so the box is invalidated below to move the playing
        // highlight from the old item to the new one.
        listBox1.SetSelected(index, listBox1.GetSelected(index));
        form1.playListNow = index;
        form1.playListNoNow = ((fileItem)listBox1.Items[index]).no;
        listBox1.Invalidate();
        // The main form is handed the file path only after the indices and number are stored, so
        // its playing state matches the highlighted row.
        form1.flvSet(((fileItem)listBox1.Items[index]).filePath);
      }
    }

    /// <summary>
    /// 選択中のアイテムの再生
    /// </summary>
    private void playSelectItem() {
      if (listBox1.SelectedItems.Count > 0) {
        // SelectedIndices is ascending, so the topmost selected row is played.
        playItem(listBox1.SelectedIndices[0]);
      }
      else if (listBox1.Items.Count > 0) {
        playItem(0);
      }
      else {
        addFile();
      }
    }

    /// <summary>
    /// ボタン状態設定
    /// </summary>
    private void selectItemCheck() {
      // Delete, deselect and properties all need at least one selected row.
      ToolStripMenuItemProperty.Enabled =
      ToolStripMenuItemCancel.Enabled =
      ToolStripMenuItemDelete.Enabled = listBox1.SelectedItems.Count > 0;

      // Select all turns off when every row is selected, and also when the list is empty, because
      // 0 equals 0.
      ToolStripMenuItemAll.Enabled =
        listBox1.SelectedItems.Count != listBox1.Items.Count;

      // Rebuilds the index cache from the current selection. The delete, mouse and drag handlers
      // depend on this call having run first.
      dragCollection.Clear();
      foreach (int index in listBox1.SelectedIndices)
        dragCollection.Add(index);
    }

    /// <summary>
    /// 再生リストから再生中のファイルを検索
    /// </summary>
    private void playItemCheck() {
      // playListNow starts at Count, which is out of range, and keeps that value if the number is
      // not found; in that case playListNoNow becomes -1.
      int count = form1.playListNow = listBox1.Items.Count;
      for (int i = 0; i < count; i++) {
        if (((fileItem)listBox1.Items[i]).no == form1.playListNoNow) {
          form1.playListNow = i;
          return;
        }
      }
      // The playing entry is gone from the list, so no row is highlighted any more.
      form1.playListNoNow = -1;
    }

    /// <summary>
    /// リサイズ時の再描画
    /// </summary>
    private void listBox1_Resize(object sender, EventArgs e) {
      // The whole box is repainted so the stripes and the clipped text match the new width.
      listBox1.Refresh();
    }

    /// <summary>
    /// 再生リストのマウス状態の処理
    /// </summary>
    private void listBox1_MouseDown(object sender, MouseEventArgs e) {
      //座標を変換して再生リストボックスのインデックスを取得する
      int index = listBox1.IndexFromPoint(listBox1.PointToClient(Control.MousePosition));
      // 左ボタン押下
      if (e.Button == MouseButtons.Left) {
        // 左ボタンのシングルクリックならドラッグ開始
        if (e.Clicks == 1) {
          // Stores the press point so MouseUp can spot a click that did not move and MouseMove can
          // spot the start of a drag.
          dragBeginLocation = e.Location;

          // A click below the last row deselects everything and empties the cache, so a later drag
          // finds nothing to move.
          if (index < 0) {
            // 枠外のクリックで選択を解除
            int count = listBox1.Items.Count;
            listBox1.BeginUpdate();
            for (int i = 0; i < count; i++) {
              listBox1.SetSelected(i, false);
            }
            listBox1.EndUpdate();
            dragCollection.Clear();
          }
          else {
            // 複数選択状態でのクリックは解除を解除
            if (dragCollection.Count > 1) {
              // Clicking one row of a multi-selection restores the whole cached selection, so the
              // group can be dragged together. MouseUp narrows it to the clicked row if the mouse
              // does not move.
              bool selectedFlag = false;
              foreach (int i in dragCollection) {
                if (i == index) {
                  selectedFlag = true;
                  break;
                }
              }
              if (selectedFlag) {
                listBox1.BeginUpdate();
                foreach (int i in dragCollection) {
                  listBox1.SetSelected(i, true);
                }
                listBox1.EndUpdate();
              }
            }
          }
        }
        // 左ボタンのダブルクリック
        // （シングルクリック２回でこちらへも２回遷移するので、通常の押下はelseで行うこと）
        else if (e.Clicks >= 2) {
          // A double-click on empty space opens the add dialog; a double-click on a row plays that
          // row.
          if (index < 0) {
            addFile();
          }
          else {
            playItem(index);
          }
        }
        else {
          // Reached only for a click count below 1; it clears any pending press.
          dragBeginLocation = Point.Empty;
        }
      }
      // 左ボタン以外の押下
      else {
        // 右ボタンで非選択状態なら項目を選択
        if (e.Button == MouseButtons.Right && index >= 0 && (Control.ModifierKeys & Keys.Control) != Keys.Control) {
          // Right-clicking an unselected row replaces the selection with it, while a row that is
          // already selected keeps the group, so the menu acts on all of it. With Ctrl held, the
          // selection is left as it is.
          if (!listBox1.GetSelected(index))
            listBox1.ClearSelected();
          listBox1.SetSelected(index, true);
          selectItemCheck();
        }
        dragBeginLocation = Point.Empty;
      }
    }

    /// <summary>
    /// 再生リストのマウスを離したときの処理
    /// </summary>
    private void listBox1_MouseUp(object sender, MouseEventArgs e) {

      // 左ボタンのシングルクリックで単一に選択
      if (dragBeginLocation != Point.Empty &&
          dragBeginLocation == e.Location &&
          (Control.ModifierKeys & Keys.Control) != Keys.Control &&
          (Control.ModifierKeys & Keys.Shift) != Keys.Shift) {
        // A press and release at the same point, without Ctrl or Shift, reduces the selection to
        // the row under the pointer, undoing the group restore from MouseDown.
        int index = listBox1.IndexFromPoint(listBox1.PointToClient(Control.MousePosition));
        if (index >= 0) {
          int collectionCount = listBox1.SelectedItems.Count;
          for (int i = 0; i < collectionCount; i++)
            listBox1.SetSelected(listBox1.SelectedIndices[0], false);
          listBox1.SetSelected(index, true);
          selectItemCheck();
        }
      }
      dragBeginLocation = Point.Empty;
    }

    /// <summary>
    /// 再生リストのマウス移動時の処理
    /// </summary>
    private void listBox1_MouseMove(object sender, MouseEventArgs e) {
      // 左ボタンのドラッグなら
      if (dragBeginLocation != Point.Empty &&
          dragBeginLocation != e.Location) {
        // Clearing the press point first ensures that a single press starts at most one drag.
        dragBeginLocation = Point.Empty;
        // いずれか選択状態なら
        if (listBox1.SelectedIndices.Count > 0) {
          // ドラッグ中
          dragFlag = true;

          // 選択アイテムチェック
          selectItemCheck();

          // ドラッグ用にリストを複写して削除
          dragCollectionObject.Clear();
          int removedCount = 0;
          listBox1.BeginUpdate();
          // Moves each selected item from the box into dragCollectionObject in ascending order.
          foreach (int index in dragCollection) {
            // The same shift as in deleteItem applies here: each earlier removal moves later items
            // up one, so index - removedCount addresses the item still to be taken.
            dragCollectionObject.Add(listBox1.Items[index - removedCount]);
            listBox1.Items.RemoveAt(index - removedCount);
            removedCount++;
          }

          // 残りの項目を解除
          int count = listBox1.Items.Count;
          for (int i = 0; i < count; i++) {
            listBox1.SetSelected(i, false);
          }
          listBox1.EndUpdate();

          // Mono の ListBox はドラッグ中の移動でも押下した行からの範囲選択を続け、その行がもう無いと
          // 例外になるため、DoDragDrop の終わりと同じく押下状態を先に解除する
          FieldInfo buttonPressed = typeof(ListBox).GetField("button_pressed", BindingFlags.NonPublic | BindingFlags.Instance);
          if (buttonPressed != null) buttonPressed.SetValue(listBox1, false);

          // ドラッグ開始
          // （Mono はドロップを DoDragDrop から戻った後に届けることがあるため、届くまで最大1秒待つ）
          if (listBox1.DoDragDrop(dragCollectionObject[0], DragDropEffects.Move) == DragDropEffects.Move) {
            // DoDragDrop is given only the first item as data; the drop handler takes the full set
            // from dragCollectionObject. The loop waits for a late drop for up to 100 passes of 10
            // ms while pumping messages.
            for (int i = 0; i < 100 && !listBox1.Items.Contains(dragCollectionObject[0]); i++) {
              Application.DoEvents();
              System.Threading.Thread.Sleep(10);
            }
          }

          // ドロップされずに終わった（取り消し、リスト外）なら元の位置へ戻す
          if (!listBox1.Items.Contains(dragCollectionObject[0])) {
            // Inserting in ascending original order puts each item back at its former index. With
            // [A,B,C,D] and B,D dragged, [A,C] becomes [A,B,C] and then [A,B,C,D].
            for (int i = 0; i < dragCollectionObject.Count; i++)
              listBox1.Items.Insert((int)dragCollection[i], dragCollectionObject[i]);
            // Adding 1 here matches the drop handler's index + 1, so the shared reselect step
            // below picks the first restored row.
            dragCollection[0] = (int)dragCollection[0] + 1;
          }

          // 再生リストから再生中のファイルを検索
          playItemCheck();

          // ドラッグ終了
          dragFlag = false;

          // 終了時に再選択状態へ
          listBox1.BeginUpdate();
          // The selection is rebuilt from dragCollection[0] alone, so after the drag only the
          // first moved row is selected.
          listBox1.ClearSelected();
          if (listBox1.Items.Count > 0) {
            // dragCollection[0] was set by listBox1_DragDrop to the drop index + 1, so subtracting
            // 1 selects the first dropped item. A drag that was not dropped put the items back and
            // raised it by 1 likewise, so the first of them is selected again.
            listBox1.SetSelected(Math.Min(listBox1.Items.Count - 1, Math.Max(0, (int)dragCollection[0] - 1)), true);
          }
          listBox1.EndUpdate();

          // 選択アイテムチェック
          selectItemCheck();

          // ドラッグ用リストのクリア
          dragCollectionObject.Clear();
        }
      }
      // 左ボタンのドラッグでなければ選択アイテムチェック
      else if (!dragFlag) {
        // Outside a drag, each mouse move keeps the menu state and the index cache in line with
        // the current selection.
        selectItemCheck();
      }
    }

    /// <summary>
    /// 再生リストの中でドラッグが始まり枠内に移動時の処理
    /// </summary>
    private void listBox1_DragEnter(object sender, DragEventArgs e) {
      // Items dragged within this list are moved; files dragged in from outside are accepted with
      // any effect; other data is refused.
      if (e.Data.GetDataPresent(typeof(fileItem)))
        e.Effect = DragDropEffects.Move;
      else if (e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effect = DragDropEffects.All;
      else
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// 再生リストのドロップ時の処理
    /// </summary>
    private void listBox1_DragDrop(object sender, DragEventArgs e) {
      if (e.Data.GetDataPresent(typeof(fileItem))) {
        // A drop below the last row appends the items at the end.
        int index = listBox1.IndexFromPoint(listBox1.PointToClient(Control.MousePosition));
        if (index < 0) {
          index = listBox1.Items.Count;
        }
        // Inserting in reverse at the same index leaves the dragged items in their original order.
        for (int i = dragCollectionObject.Count - 1; i >= 0; i--) {
          listBox1.Items.Insert(index, dragCollectionObject[i]);
        }
        // Tells listBox1_MouseMove where the dropped block starts; it subtracts 1 again when it
        // reselects.
        dragCollection[0] = index + 1;
      }
      else if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
        // Dropped paths go through the same folder, playlist and file handling as the add dialog,
        // and the folder of the last one is remembered.
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        addFiles(files);
        form1.openDirectory = Path.GetDirectoryName(files[files.Length - 1]);
      }
    }

    /// <summary>
    /// アイテム単位の描画
    /// </summary>
    private void listBox1_DrawItem(object sender, DrawItemEventArgs e) {
      // Each row is drawn as follows: the default background, a red fill for the playing row or a
      // darker stripe on even rows when unselected, then text without wrapping. Drawing row 0, or
      // a call with no row, also runs listStateSet.
      e.DrawBackground();

      // 空白行以外を合成
      if (((ListBox)sender).Items.Count > 0) {
        // 非選択状態なら
        if ((e.State & DrawItemState.Selected) != DrawItemState.Selected) {
          // 再生中のファイルならハイライト
          if (((fileItem)listBox1.Items[e.Index]).no == form1.playListNoNow) {
            // The playing row is highlighted only while it is not selected; the selection colour
            // takes precedence.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(168, 51, 51)))
              e.Graphics.FillRectangle(brush, e.Bounds);
          }
          // 再生中以外
          else {
            // Even-indexed rows get the stripe and odd rows keep the black box background, so rows
            // alternate.
            if (e.Index % 2 == 0) {
              // ストライプスクリーン
              using (SolidBrush brush = new SolidBrush(Color.FromArgb(51, 51, 51)))
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
          }
        }
        string itemStr = ((ListBox)sender).Items[e.Index].ToString();
        // The text is inset 3 pixels right and 2 down from the row bounds.
        Rectangle rectangle = new Rectangle(e.Bounds.X + 3, e.Bounds.Y + 2, e.Bounds.Width, e.Bounds.Height);
        using (SolidBrush brush = new SolidBrush(e.ForeColor))
        using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
          e.Graphics.DrawString(itemStr, e.Font, brush, rectangle, format);

        e.DrawFocusRectangle();
      }

      // 全項目描画後
      if (e.Index < 0 || e.Index == 0) listStateSet();
    }

    /// <summary>
    /// 全項目描画後、またはリストが空になった後の状態設定
    /// （Mono の ListBox は空のとき DrawItem を発生させないため、空にした処理からも呼ぶ）
    /// </summary>
    private void listStateSet() {
      // 再生リストへ格納
      form1.playList.Clear();

      // form1.playList is rebuilt from scratch from the box, so it holds only titles and paths,
      // not the item numbers.
      foreach (fileItem fItem in listBox1.Items) {
        form1.playList.Add(new playListItem(fItem.title, fItem.filePath));
      }

      // タイトルの設定
      titleSet();

      // Sorting and the main form's ignore option are available whenever the list has any items.
      ToolStripMenuItemSort.Enabled =
      form1.ToolStripMenuItemIgnore.Enabled = form1.playList.Count > 0;
      // Previous and next need at least two playlist items, or more than three entries in the main
      // form's current-folder menu.
      form1.ToolStripMenuItemPreviousFile.Enabled = form1.ToolStripMenuItemNextFile.Enabled =
        form1.playList.Count > 1 || form1.ToolStripMenuItemNowFolderFiles.DropDownItems.Count > 3;

      // 最後に項目がクリアされたならNo初期化
      if (!(listBox1.Items.Count > 0)) itemNo = 0;
    }

    /// <summary>
    /// タイトルバーの設定
    /// </summary>
    private void titleSet() {
      // The title bar reads the list title, or "untitled" when none is set, followed by the item
      // count in parentheses.
      string titleStr = " ";
      if (form1.playListTitle == string.Empty) titleStr += "名称未設定";
      else titleStr += form1.playListTitle;
      titleStr += " - プレイリスト (" + listBox1.Items.Count + ")";
      // Text is assigned only when it changes, which avoids repainting the caption on every row
      // draw.
      if (this.Text != titleStr)
        this.Text = titleStr;
    }

    /// <summary>
    /// キー押下時の処理
    /// </summary>
    private void keyDown(object sender, KeyEventArgs e) {
      // Mono はコンテキストメニューのショートカットキーを処理しないため、ここで実行
      foreach (ToolStripItem item in contextMenuStrip1.Items) {
        // Only top-level menu items are matched here. Items in the list-file and sort submenus are
        // matched by the explicit key checks below.
        ToolStripMenuItem menuItem = item as ToolStripMenuItem;
        if (menuItem != null && menuItem.Enabled && menuItem.ShortcutKeys == e.KeyData) {
          menuItem.PerformClick();
          return;
        }
      }
      // Enter plays the selected row, the first row, or opens the add dialog, in that order of
      // preference.
      if (e.KeyCode == Keys.Return) {
        playSelectItem();
      }
      else if (e.KeyCode == Keys.F1) {
        if (ToolStripMenuItemOpen.Enabled) open();
      }
      else if ((ModifierKeys & Keys.Control) == Keys.Control) {
        // Ctrl+N does the same work as the New menu item.
        if (e.KeyCode == Keys.N) {
          if (ToolStripMenuItemNew.Enabled) {
            newPlayList();
            form1.playListFilePath = form1.playListTitle = string.Empty;
            listStateSet();
          }
        }
        else if (e.KeyCode == Keys.S) {
          if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
            if (ToolStripMenuItemSaveNew.Enabled) newNameSave();
          }
          else {
            if (ToolStripMenuItemSave.Enabled) overWriteSave();
          }
        }
        else if (ToolStripMenuItemSort.Enabled) {
          // The sort keys work only while the sort menu is enabled, that is while the list has
          // items.
          if (e.KeyCode == Keys.F) {
            sort(SortComparer.SortKey.fileName);
          }
          else if (e.KeyCode == Keys.P) {
            sort(SortComparer.SortKey.filePath);
          }
          else if (e.KeyCode == Keys.E) {
            sort(SortComparer.SortKey.reverse);
          }
          else if (e.KeyCode == Keys.R) {
            sort(SortComparer.SortKey.random);
          }
        }
      }
    }

    /// <summary>
    /// 多重起動対応
    /// </summary>
    protected override void WndProc(ref Message m) {
      // 受信確認
      if (m.Msg == WM_COPYDATA) {
        // A WM_COPYDATA message carries one path as a UTF-16 string in lpData, which is passed to
        // the main form's open routine before that window is brought forward.
        COPYDATASTRUCT cds = (COPYDATASTRUCT)
          m.GetLParam(typeof(COPYDATASTRUCT));
        string[] files = new string[] { Marshal.PtrToStringUni(cds.lpData) };
        form1.filesOpen(files);
        form1.windowActivate();
      }

      // Every message, including WM_COPYDATA, still goes on to the base handler.
      base.WndProc(ref m);
    }

    /// <summary>
    /// プレイリストの位置と大きさ格納
    /// </summary>
    private void PlayListForm_FormClosed(object sender, FormClosedEventArgs e) {
      // The bounds are saved on close, and PlayListForm_Load restores them the next time the form
      // opens.
      form1.playListRectangle = this.Bounds;
    }

    /// <summary>
    /// Comparer for ArrayList.Sort; sort() uses it only with the fileName and filePath keys and
    /// handles reverse and random without it.
    /// </summary>
    public class SortComparer : IComparer {
      public enum SortKey {
        fileName,
        filePath,
        reverse,
        random
      }
      public SortKey Key;
      public SortComparer(SortKey k) {
        this.Key = k;
      }

      /// <summary>
      /// Both keys compare with string.Compare using the current culture and case sensitivity;
      /// items are cast to fileItem.
      /// </summary>
      public int Compare(object x, object y) {
        switch (Key) {
          case SortKey.fileName:
            // Compares only the last path component, so items with the same file name in different
            // folders compare as equal.
            return string.Compare(Path.GetFileName(((fileItem)x).filePath), Path.GetFileName(((fileItem)y).filePath));

          case SortKey.filePath:
            return string.Compare(((fileItem)x).filePath, ((fileItem)y).filePath);

          // Reverse and random have no ordering here, so every pair compares as equal.
          default:
            return 0;
        }
      }
    }
  }
}
