namespace JalvoRia.VBReport8.WPF
{
    internal static class Tools {}
}
