/*
 * Keeps one persistent instance that tags a UI Toolkit tree with either the data-theme-dark or the
 * data-theme-light class, stores the choice in PlayerPrefs under "Theme" and notifies subscribers.
 * The root comes either from a UIDocument on the same object in OnEnable or from Initialize, and
 * both load the saved value and apply it at once. Every change passes through ApplyTheme, which
 * updates the state, restyles the root and every element its query returns, saves the preference
 * and then invokes OnThemeChanged.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ThemeManager : MonoBehaviour
{
    private ThemeType currentTheme;
    private VisualElement root;
    private const string THEME_PREF_KEY = "Theme";

    /// <summary>
    /// The first instance to awake sets this; any later instance destroys its own GameObject.
    /// </summary>
    public static ThemeManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        var uiDocument = GetComponent<UIDocument>();
        if (uiDocument != null)
        {
            root = uiDocument.rootVisualElement;
            LoadSavedTheme();
        }
    }

    public void Initialize(VisualElement rootElement)
    {
        root = rootElement;
        // Calling this replaces a root taken from the UIDocument and reapplies the saved theme to
        // the new tree.
        LoadSavedTheme();
    }

    private void LoadSavedTheme()
    {
        // A missing key yields "Dark". A string that fails the case-sensitive parse, such as
        // "dark", also falls back to Dark.
        string savedTheme = PlayerPrefs.GetString(THEME_PREF_KEY, "Dark");
        if (System.Enum.TryParse(savedTheme, out ThemeType theme))
        {
            currentTheme = theme;
        }
        else
        {
            // Default to Dark if the stored value is invalid
            currentTheme = ThemeType.Dark;
        }

        ApplyTheme(currentTheme);
        Debug.Log($"ThemeManager: Loaded theme '{currentTheme}' from preferences");
    }

    public void ApplyTheme(ThemeType theme)
    {
        currentTheme = theme;
        
        // With a null root, the class changes are skipped and an error is logged, but the theme is
        // still saved and listeners are still notified.
        if (root != null)
        {
            // Apply the appropriate data-theme attribute
            string themeAttribute = theme == ThemeType.Dark ? "dark" : "light";
            
            // Remove existing theme attributes from root
            root.RemoveFromClassList("data-theme-dark");
            // Removing both classes before adding one keeps exactly one theme class on the
            // element.
            root.RemoveFromClassList("data-theme-light");
            
            // Add the new theme attribute as a class
            root.AddToClassList($"data-theme-{themeAttribute}");
            
            // Apply theme to all child elements to ensure inheritance
            ApplyThemeToChildren(root, themeAttribute);
            
            Debug.Log($"ThemeManager: Applied theme '{theme}' with class 'data-theme-{themeAttribute}'");
            Debug.Log($"ThemeManager: Root element name: {root.name}");
            Debug.Log($"ThemeManager: Root element classes: {string.Join(", ", root.GetClasses())}");
        }
        else
        {
            Debug.LogError("ThemeManager: root element is null! Cannot apply theme.");
        }

        // Save the theme preference
        SaveTheme(theme);
        
        // Notify listeners
        NotifyThemeChanged();
    }

    /// <summary>
    /// Every call lists and edits the whole tree, so the cost grows with the element count.
    /// </summary>
    private void ApplyThemeToChildren(VisualElement element, string themeAttribute)
    {
        // Apply theme attribute to all child elements
        var allElements = element.Query<VisualElement>().ToList();
        foreach (var child in allElements)
        {
            child.RemoveFromClassList("data-theme-dark");
            child.RemoveFromClassList("data-theme-light");
            child.AddToClassList($"data-theme-{themeAttribute}");
            
            // Specifically log the statusPanel
            if (child.name == "statusPanel")
            {
                Debug.Log($"ThemeManager: Found and themed statusPanel with class 'data-theme-{themeAttribute}'");
            }
        }
        
        Debug.Log($"ThemeManager: Applied theme to {allElements.Count} total elements");
        
        // Alternative: Try to find statusPanel specifically
        var statusPanel = element.Q<VisualElement>("statusPanel");
        // This second pass repeats the same class change on the first element named statusPanel
        // and only adds logging.
        if (statusPanel != null)
        {
            statusPanel.RemoveFromClassList("data-theme-dark");
            statusPanel.RemoveFromClassList("data-theme-light");
            statusPanel.AddToClassList($"data-theme-{themeAttribute}");
            Debug.Log($"ThemeManager: Directly found and themed statusPanel");
        }
        else
        {
            Debug.Log($"ThemeManager: Could not find statusPanel directly");
        }
    }

    public void ToggleTheme()
    {
        ThemeType previousTheme = currentTheme;
        ThemeType newTheme = currentTheme == ThemeType.Dark ? ThemeType.Light : ThemeType.Dark;
        ApplyTheme(newTheme);
        Debug.Log($"ThemeManager: Toggled theme from '{previousTheme}' to '{newTheme}'");
    }

    public ThemeType GetCurrentTheme()
    {
        return currentTheme;
    }

    public string GetThemeIcon()
    {
        // Returns the other theme's name, the one a toggle would switch to, while
        // GetThemeDisplayName returns the current one.
        return currentTheme == ThemeType.Dark ? "Light" : "Dark";
    }

    public string GetThemeDisplayName()
    {
        return currentTheme == ThemeType.Dark ? "Dark" : "Light";
    }

    private void SaveTheme(ThemeType theme)
    {
        PlayerPrefs.SetString(THEME_PREF_KEY, theme.ToString());
        // Writes the preferences on every change instead of waiting for exit.
        PlayerPrefs.Save();
        Debug.Log($"ThemeManager: Saved theme '{theme}' to preferences");
    }

    private void NotifyThemeChanged()
    {
        // Notify listeners that theme has changed
        OnThemeChanged?.Invoke(currentTheme);
    }

    // Event for theme change notifications
    public System.Action<ThemeType> OnThemeChanged;

    // Method for other components to register for theme changes
    public void RegisterThemeChangeListener(System.Action<ThemeType> listener)
    {
        // Delegates combine, so a listener registered twice is called twice, and each unregister
        // removes one copy.
        OnThemeChanged += listener;
    }

    public void UnregisterThemeChangeListener(System.Action<ThemeType> listener)
    {
        OnThemeChanged -= listener;
    }
} 
