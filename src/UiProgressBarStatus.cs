/*
 * Holds a progress value, its progress type and a stage label.
 */
using ALMACore.Core.DataTypes;

public class UiProgressBarStatus
{
    public int uiProgressValue;
    public ALMAProgressType uiProgressType;
    public string uiStage = "";
}
