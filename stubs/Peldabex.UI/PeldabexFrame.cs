// Stand-in for the vendor's PeldabexFrame control: a plain WPF Frame without its navigation bar.
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Peldabex.UI.Controls
{
    public class PeldabexFrame : Frame
    {
        public PeldabexFrame()
        {
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
        }
    }
}
