using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

namespace AlmaSim.Tests
{
    /// <summary>
    /// ThemeManager on the UI document's object, run by the engine loop as the player does: the theme class on the root
    /// and every descendant at start, ToggleTheme, and the choice kept in PlayerPrefs "Theme" for the next start, in a
    /// persistent data folder of the test's own.
    /// </summary>
    public class ThemeTests
    {
        private readonly string dataHome = PlayerRun.NewFolder();

        public ThemeTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataHome);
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
            GameObject first = StartUi(out VisualElement root);
            AssertTheme(root, "data-theme-dark", "data-theme-light");

            ThemeManager.Instance.ToggleTheme();
            AssertTheme(root, "data-theme-light", "data-theme-dark");
            Assert.Contains("Theme\tLight", File.ReadAllText(Path.Combine(dataHome, "AlmaSim", "PlayerPrefs.txt")));

            Object.DestroyImmediate(first);
            GameObject second = StartUi(out VisualElement root2);
            Assert.Equal(ThemeType.Light, ThemeManager.Instance.GetCurrentTheme());
            AssertTheme(root2, "data-theme-light", "data-theme-dark");
            Object.DestroyImmediate(second);
        }
    }
}
