using System.Security;

namespace BrineNor.ViewModels.Contracts;

/// <summary>
/// The dialogs that the application shows on behalf of the libraries; the application hands in its implementation.
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Asks the user for a password.
    /// </summary>
    /// <returns>The password, or null when the user cancels.</returns>
    SecureString? ShowPasswordDialog(string message);
}
