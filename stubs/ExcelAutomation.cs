namespace JalvoRia.VBReport8.WPF
{
    public class ExcelAutomation {}
}
namespace JalvoRia.VBReport8.WPF
{
    public class AutomationProgressEventArgs : System.EventArgs {}
}
