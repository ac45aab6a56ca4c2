using System.Windows;

namespace Taldaro.Engage.JabraControl
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}
