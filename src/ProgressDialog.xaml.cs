namespace JalvoRia.VBReport8.WPF
{
    public partial class ProgressDialog : System.Windows.Window {}
}
