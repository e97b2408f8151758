/*
 * Entry point that allows a single running instance. A mutex named after the type's full name
 * detects a running copy; the new process then sends its first argument to that copy's windows as
 * WM_COPYDATA and exits. Otherwise it runs `Form1` with the arguments made absolute. A second
 * start with no arguments still opens a window of its own.
 */
namespace Flavie {
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows.Forms;

  /// <summary>
  /// エントリポイント
  /// </summary>
  public static class Program {
    /// <summary>
    /// WM_COPYDATA メッセージ
    /// </summary>
    private const int WM_COPYDATA = 0x004A;

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

    /// <summary>
    /// コマンドラインのファイルを絶対パスにして渡してメインフォームを起動
    /// （多重起動ならファイルを起動中のプログラムへ渡して終了）
    /// </summary>
    [STAThread]
    public static void Main(string[] args) {
      // Made absolute here because the receiving process has a different current directory.
      args = Array.ConvertAll(args, Path.GetFullPath);
      bool createdNew;
      // The mutex is owned and held for the whole `Application.Run`, so later starts see
      // `createdNew` false.
      using (Mutex mutex = new Mutex(true, typeof(Program).FullName, out createdNew)) {
        if (!createdNew && args.Length > 0) {
          // Only the first path is passed on.
          sendFile(args[0]);
          return;
        }
        Application.EnableVisualStyles();
        Application.Run(new Form1(args));
      }
    }

    /// <summary>
    /// 起動中の同名プロセスのウィンドウへ WM_COPYDATA でファイルパスを送信
    /// </summary>
    private static void sendFile(string filePath) {
      COPYDATASTRUCT cds = new COPYDATASTRUCT();
      cds.lpData = Marshal.StringToHGlobalUni(filePath);
      // Bytes of UTF-16 text plus the terminating null: "C:\a.flv" is 8 characters, so 18 bytes.
      cds.cbData = (filePath.Length + 1) * 2;
      Process current = Process.GetCurrentProcess();
      foreach (Process process in Process.GetProcessesByName(current.ProcessName)) {
        if (process.Id == current.Id)
          continue;
        // The callback returns true to keep enumerating, so every top-level window of each
        // matching process gets the message.
        EnumWindows(delegate(IntPtr hWnd, IntPtr lParam) {
          int processId;
          GetWindowThreadProcessId(hWnd, out processId);
          if (processId == process.Id)
            SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref cds);
          return true;
        }, IntPtr.Zero);
      }
      // `SendMessage` waits for each receiver, so the buffer is freed only after all of them have
      // been handled.
      Marshal.FreeHGlobal(cds.lpData);
    }
  }
}
