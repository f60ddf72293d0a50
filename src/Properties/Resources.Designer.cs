namespace JalvoRia.VBReport8.WPF.Properties
{
    internal class Resources {}
}
