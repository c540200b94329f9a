using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using UnityEngine.UIElements;

/// <summary>
/// A modal wizard that AlmaModalWizardManager opens over the main window: its template is
/// instantiated, then the wizard is initialised on it.
/// </summary>
public interface IWizard
{
    void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log);
    string GetName();
    string GetWizardTemplatePath();
}
