// Stand-in for the vendor's MetroWindow control: a plain WPF Window.
using System.Windows;

namespace Peldabex.UI.Controls
{
    public class MetroWindow : Window
    {
    }
}
