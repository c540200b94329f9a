/*
 * Holds a warning's title, the server response and a display message, and runs a confirm action
 * when a positive result is set.
 */
using ALMACore.UiHelper;
using UnityEngine;

public class WarningDialog
{
    public string Title;
    public UiResponse ServerResponse;
    public string Message;
    private System.Action<Logger> onConfirm;
    public WarningDialog(string title, UiResponse message, System.Action<Logger> action)
    {
        this.Title = title;
        this.ServerResponse = message;
        // The display message is the response's Message with a fixed AlmaCore prefix.
        this.Message = "AlmaCore Message: " + ServerResponse.Message;
        this.onConfirm = action;

    }

    public void SetResult(bool result, Logger log)
    {
        // A false result or a missing action does nothing. The action receives the logger passed
        // to SetResult.
        if (result && onConfirm != null)
        {
            onConfirm(log);
        }
    }
}
