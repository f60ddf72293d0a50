namespace JalvoRia.VBReport8.WPF
{
    public class Document {}
}
