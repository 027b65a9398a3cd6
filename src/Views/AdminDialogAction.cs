/*
 * Lists admin dialog actions; None is zero, so it is the default.
 */
namespace ZalroZa.Views;

public enum AdminDialogAction
{
    None,
    OpenWindows,
    EnableKiosk,
    RemoveKiosk,
    Recheck
}
