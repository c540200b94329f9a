using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// ThemeManager on the UI document's object, run by the engine loop as the player does: the theme class on the root
/// and every descendant at start, ToggleTheme, and the choice kept in PlayerPrefs "Theme" for the next start.
/// </summary>
public class ThemeTests : IDisposable
{
    private readonly string savedTheme = PlayerPrefs.HasKey("Theme") ? PlayerPrefs.GetString("Theme") : null;

    public void Dispose()
    {
        if (savedTheme == null)
        {
            PlayerPrefs.DeleteKey("Theme");
        }
        else
        {
            PlayerPrefs.SetString("Theme", savedTheme);
        }
        PlayerPrefs.Save();
    }

    private static GameObject StartUi(out VisualElement root)
    {
        var go = new GameObject("ThemeDocument");
        root = go.AddComponent<UIDocument>().rootVisualElement;
        var statusPanel = new VisualElement { name = "statusPanel" };
        statusPanel.Add(new Label("Ready"));
        root.Add(statusPanel);
        root.Add(new Button { text = "OK" });
        go.AddComponent<ThemeManager>();
        EngineHost.Tick(0.02f);
        UIHost.Tick();
        return go;
    }

    private static void AssertTheme(VisualElement root, string on, string off)
    {
        Assert.All(UIHost.Walk(root), e =>
        {
            Assert.Contains(on, e.GetClasses());
            Assert.DoesNotContain(off, e.GetClasses());
        });
    }

    [Fact]
    public void StartsDarkOnEveryElement_ToggleSwitchesToLight_NextStartKeepsLight()
    {
        PlayerPrefs.DeleteKey("Theme");
        GameObject first = StartUi(out VisualElement root);
        AssertTheme(root, "data-theme-dark", "data-theme-light");

        ThemeManager.Instance.ToggleTheme();
        AssertTheme(root, "data-theme-light", "data-theme-dark");
        Assert.Equal("Light", PlayerPrefs.GetString("Theme"));

        Object.DestroyImmediate(first);
        GameObject second = StartUi(out VisualElement root2);
        Assert.Equal(ThemeType.Light, ThemeManager.Instance.GetCurrentTheme());
        AssertTheme(root2, "data-theme-light", "data-theme-dark");
        Object.DestroyImmediate(second);
    }
}
