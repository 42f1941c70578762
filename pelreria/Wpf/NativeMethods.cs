using System;
using System.Runtime.InteropServices;

namespace pelreria.Wpf {
    /// <summary>
    /// ネイティブメソッドの呼び出し
    /// </summary>
    static class NativeMethods {
        /// <summary>
        /// GDIオブジェクトの削除
        /// </summary>
        /// <param name="hObject">オブジェクトのハンドル</param>
        /// <returns>削除の成否</returns>
        [DllImport( "gdi32.dll" )]
        public static extern bool DeleteObject( IntPtr hObject );
    }
}
