/*
 * Holds two constant button captions, each ending with an ellipsis.
 */
namespace ZalroZa.Models;

internal static class DialogButtonFeedback
{
    public const string LinkActiveConfirmingLabel = "Confirming...";
    public const string LinkNotActiveClosingLabel = "Closing simulator...";
}
