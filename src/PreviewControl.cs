namespace JalvoRia.VBReport8.WPF
{
    public class PreviewControl : System.Windows.FrameworkElement {}
}
