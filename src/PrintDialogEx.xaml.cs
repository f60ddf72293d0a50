namespace JalvoRia.VBReport8.WPF
{
    public partial class PrintDialogEx : System.Windows.Window {}
}
