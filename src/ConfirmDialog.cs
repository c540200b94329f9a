using System;

/// <summary>
/// Class to use in SFB MessageBox.Show style
/// <code>
/// var dialog = new ConfirmDialog("Rename Project", "Are you sure you want to rename the current project?", () => { }, null);
/// </code>
/// Dialogs are defined using Resources/UI/Wizards/ConfirmDialog.uxml
/// </summary>
public class ConfirmDialog
{
    /// <summary>
    /// Dialog title 
    /// </summary>
    public string Title;
    /// <summary>
    /// Dialog message
    /// </summary>
    public string Message;

    /// <summary>
    /// Defines the default to show should the action get confirmed
    /// It sits in Resources/UI/Wizards/ConfirmDialog.uxml
    /// </summary>
    public string RedirectTemplatePath = null;

    /// <summary>
    /// Action to call on Ok
    /// </summary>
    private Action onConfirm;

    /// <summary>
    /// Create a confirm dialog
    /// </summary>
    public ConfirmDialog(string title, string message, Action action, string redirect = null)
    {
        this.Title = title;
        this.Message = message;
        this.RedirectTemplatePath = redirect;
        this.onConfirm = action;
    }

    public void SetResult(bool result)
    {
        // Only a positive result runs the action; a cancel does nothing and a null action is
        // ignored.
        if (result && onConfirm != null)
        {
            onConfirm.Invoke();
        }
    }
}
