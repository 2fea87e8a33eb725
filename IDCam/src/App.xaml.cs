using System.Windows;

namespace IDCam
{
    public partial class App : Application
    {
    }
}
