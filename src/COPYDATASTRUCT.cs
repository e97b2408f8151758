/*
 * Mirrors the Win32 copy-data record: a tag, a byte count and a pointer to the data.
 */
namespace Flavie {
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// WM_COPYDATA で受け渡すデータ
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct COPYDATASTRUCT {
    public IntPtr dwData;
    public int cbData;
    public IntPtr lpData;
  }
}
