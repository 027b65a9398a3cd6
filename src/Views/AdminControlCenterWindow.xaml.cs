using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Views;

/// <summary>
/// None comes first, so a default value means no action was chosen.
/// </summary>
public enum AdminDialogAction
{
    None,
    OpenWindows,
    EnableKiosk,
    RemoveKiosk,
    Recheck
}
