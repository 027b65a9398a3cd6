using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ZalroZa.Models;

namespace ZalroZa
{
    public partial class MainWindow : Window
    {
        private sealed partial record StateDefinition
        {
        }
    }
}
