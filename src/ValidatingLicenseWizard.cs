/*
 * Shows an animated row of circles while a license is validated. The wizard has no buttons, so its
 * cache and handler steps are empty. SetupInitialState schedules a repeating task that recolours
 * the circles one at a time, cycling through gray, amber and red style classes.
 */
using System.Collections.Generic;
using System.Linq;
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;

public class ValidatingLicenseWizard : IWizard
{
    public static readonly string template = "UI/Wizards/ValidatingLicense";
    private VisualElement root;
    private ALMAProgressHelper progress;
    private Logger log;

    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        root = panelRoot;
        this.progress = progress;
        this.log = log;

        // Initialize all interactive elements
        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();
    }

    public string GetName()
    {
        return "Validating License";
    }

    public string GetWizardTemplatePath()
    {
        return template;
    }

    private void CacheUIReferences()
    {

    }

    private void SetupEventHandlers()
    {

    }

    private void SetupInitialState()
    {
        // Every element named circle takes part, in tree order.
        List<VisualElement> children = root.Query<VisualElement>("circle").ToList();
        string[] loopValues = new string[] { "almaLoadingCircleIconGray", "almaLoadingCircleIconAmber", "almaLoadingCircleIconRed" };

        int N = children.Count;
        int loopIndex = 0;
        int index = 0;
        // prevIndex starts at the last circle, so the first tick paints circle N-2, or circle 0
        // when N is 1.
        int prevIndex = N - 1;
        // With no circles nothing is scheduled, which also keeps the interval from dividing by
        // zero.
        if (N > 0)
        {
            // The interval is 20000 / N / 3 milliseconds with integer division, so a round through
            // all three colours takes about 3N ticks, or roughly 20 seconds. For N = 10 it is 666
            // ms per tick.
            root.schedule.Execute(() =>
            {
                string className = loopValues[loopIndex];

                // Start going backwards from the current index
                index = (prevIndex == 0) ? N - 1 : prevIndex - 1;
                // ClearClassList drops every class on the circle, including any from the template,
                // before the current colour is added.
                children[index].ClearClassList();
                children[index].AddToClassList(className);
                prevIndex = index;

                // The colour advances each time circle 0 is painted and wraps after the third
                // colour.
                if (prevIndex == 0)
                {
                    loopIndex++;
                    if (loopIndex >= loopValues.Length)
                        loopIndex = 0;
                }
            }).Every((20000) / N / loopValues.Length);
        }
    }
}
