namespace JalvoRia.VBReport8.WPF
{
    public class View {}
}
namespace JalvoRia.VBReport8.WPF
{
    public class PDFPageSavedEventArgs : System.EventArgs {}
}
