namespace JalvoRia.VBReport8.WPF
{
    internal class WPFGradation {}
}
