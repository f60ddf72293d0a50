namespace JalvoRia.VBReport8.WPF
{
    public class WPFView {}
}
