using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using SelviNix;
using Ookii.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using SFB;
using Logger = ALMACore.UiHelper.Logger;

/// <summary>
/// Imports the license file
/// Uses: Resources/UI/Wizards/LicenseCheckContainer.uxml
/// </summary>
public class ImportLicenseWizard : IWizard
{
    // The template path to the wizard visual tree (under Resources)
    public static readonly string template = "UI/Wizards/LicenseCheckContainer";

    // The root of the wizard element
    private VisualElement root;
    private Button LicenseButton;
    private Button ExitButton;
    private Label LicenseMessageLabel;

    // The progress bar
    private ALMAProgressHelper progress;
    private Logger log;

    /// <summary>
    /// Set up the wizard
    /// </summary>
    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        this.root = panelRoot;

        this.progress = progress;
        this.log = log;

        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();

        Debug.Log($"ImportNodesWizard: Initialized successfully");
    }

    public string GetName() => "Import License Wizard";

    public string GetWizardTemplatePath() => template;

    /// <summary>
    /// Gets the UI components from the uxml
    /// </summary>
    private void CacheUIReferences()
    {
        LicenseButton = root.Q<Button>("ImportLicenseButton");
        ExitButton = root.Q<Button>("ExitButton");
        LicenseMessageLabel = root.Q<Label>("LicenseMessageLabel");
    }

    /// <summary>
    /// Set up the events for interactions
    /// </summary>
    private void SetupEventHandlers()
    {
        LicenseButton.clicked += LicenseButton_clicked;
        ExitButton.clicked += ExitButton_clicked;
    }

    /// <summary>
    /// Unregister the events
    /// </summary>
    private void UnregisterEventHandlers()
    {
        LicenseButton.clicked -= LicenseButton_clicked;
        ExitButton.clicked -= ExitButton_clicked;
    }

    /// <summary>
    /// Set up the initial state
    /// </summary>
    private void SetupInitialState()
    {
        LicenseMessageLabel.text = "<" + ALMA.Message + ">";
    }

    /// <summary>
    /// Close the wizard
    /// </summary>
    private void ExitButton_clicked()
    {
        Application.Quit();
    }

    private async void LicenseButton_clicked()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Select the License (.lic) file", "", "lic", false);

        // An empty array means the dialog was cancelled.
        string licenseFile = paths.Length > 0 ? paths[0] : null;

        if (licenseFile != null)
        {
            // if the new license is the same as the old
            if (string.Equals(licenseFile, ALMA.LicensePath, System.StringComparison.OrdinalIgnoreCase))
            {
                progress?.Report("Please select another license file", 0, ALMAProgressType.Error);
            }
            else // otherwise replace the license file
            {
                var licenseKey = ReadLicenseFile(licenseFile);
                // A read failure returns an empty string, so an unreadable file and an empty first
                // line are reported the same way.
                if (licenseKey == null || licenseKey == string.Empty)
                {
                    LicenseMessageLabel.text = "<Error: License file is not valid>";
                    progress?.Report("License file is not valid", 0, ALMAProgressType.Error);
                }
                else
                {
                    // if the new license is not invalid then replace the old
                    var createDestination = CreateLicenseFile(ALMA.LicensePath, licenseKey);
                    // An empty string means success; any other value is the exception message from
                    // the write.
                    if (createDestination == string.Empty)
                    {
                        if (ALMAInstance.HasInstance)
                        {
                            var val = await ALMAInstance.GetInstance().ResetAlmaCoreLicense();
                            LicenseMessageLabel.text = "<" + val.Message + ">";

                            if (val.OK)
                            {
                                progress?.Report("License validated!", 0, ALMAProgressType.Info);
                                // Handlers are removed only on success, so a failed attempt leaves
                                // the buttons live for another try.
                                UnregisterEventHandlers();
                                AlmaModalWizardManager.CloseWizard();
                            }
                            else
                            {
                                progress?.Report("Error: " + val.Message, 0, ALMAProgressType.Error);
                            }
                        }
                        else
                        {
                            LicenseMessageLabel.text = "<Internal Error: ALMA Game Object Not Ready>";
                            progress?.Report("Error: ALMA Game Object Not Ready", 0, ALMAProgressType.Error);
                        }
                    }
                    else
                    {
                        LicenseMessageLabel.text = "<Error: " + createDestination + ">";
                        progress?.Report("Error: " + createDestination, 0, ALMAProgressType.Error);
                    }
                }
            }

        }
        else
        {
            progress?.Report("Please select a license file", 0, ALMAProgressType.Error);
        }
    }

    /// <summary>
    /// Read the first line of the license file
    /// </summary>
    private string ReadLicenseFile(string path)
    {
        try
        {
            // Only the first line is taken as the key; later lines are ignored.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
            {
                return sr.ReadLine();
            }
        }
        catch (System.Exception error)
        {
            log?.Log(error.Message, ALMAProgressType.Error);
        }

        // An empty string, not null, marks a failed read.
        return string.Empty;
    }

    /// <summary>
    /// Create the license file
    /// </summary>
    private string CreateLicenseFile(string path, string licenseKey)
    {
        try
        {
            // Create a new file or overwrite the existing file
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false))
            {
                sw.Write(licenseKey);
            }

            return string.Empty;
        }
        catch (System.Exception error)
        {
            return error.Message;
        }
    }
}
