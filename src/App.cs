using System.Windows;

namespace IU_LogDataRS
{
    /// <summary>
    /// Empty subclass of the WPF Application; it adds no startup logic of its own.
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
