namespace JalvoRia.VBReport8.WPF
{
    public partial class PrintSetDialog : System.Windows.Window {}
}
