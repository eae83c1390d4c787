// Stands in for MahApps.Metro, which the package registry does not serve: the windows derive from
// MetroWindow and name it through the xmlns below, and no member of it is called.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain Window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
