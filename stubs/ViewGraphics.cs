// Stand-in for the report engine's wrapper of the layout device's GDI Graphics.
namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// レイアウトの計測に使うデバイス (プリンタまたは画面) の Graphics
    /// </summary>
    public class ViewGraphics
    {
        System.Drawing.Graphics graphics;

        /// <summary>
        /// デバイスの Graphics を保持します。
        /// </summary>
        /// <param name="graphics">デバイスの Graphics</param>
        /// <param name="mode">グラフィックス モード (Compatible は GDI の既定値のため、Graphics はそのまま使います)</param>
        public ViewGraphics(System.Drawing.Graphics graphics, GraphicsMode mode)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// デバイスの Graphics
        /// </summary>
        public System.Drawing.Graphics Graphics
        {
            get { return graphics; }
        }
    }
}
