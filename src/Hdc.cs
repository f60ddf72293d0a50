/*
 * Owns one GDI device context, made either for the screen or for a named printer, and frees it
 * through Release.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// Win32 のデバイス コンテキスト
    /// </summary>
    internal class Hdc
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr CreateDC(string driver, string device, string output, IntPtr devMode);

        [DllImport("gdi32.dll")]
        static extern bool DeleteDC(IntPtr hdc);

        IntPtr hDC;

        /// <summary>
        /// プリンタ名のデバイス コンテキストを作成します。空文字列は画面です。
        /// </summary>
        public Hdc(string deviceName)
        {
            // deviceName must not be null, since its Length is read first. CreateDC returns
            // IntPtr.Zero on failure, and HDC then hands out that zero handle.
            hDC = deviceName.Length == 0 ? CreateDC("DISPLAY", null, null, IntPtr.Zero) :
                CreateDC("WINSPOOL", deviceName, null, IntPtr.Zero);
        }

        /// <summary>
        /// デバイス コンテキストのハンドルを取得します。
        /// </summary>
        public IntPtr HDC
        {
            get { return hDC; }
        }

        /// <summary>
        /// デバイス コンテキストを解放します。
        /// </summary>
        public void Release()
        {
            if (hDC != IntPtr.Zero)
            {
                DeleteDC(hDC);
                // Zeroing the handle makes a second Release do nothing rather than delete the same
                // context twice.
                hDC = IntPtr.Zero;
            }
        }
    }
}
