using System.Windows;

namespace ViewerExample
{
    public partial class App : Application
    {
    }
}
