/*
 * Fills a container with engine settings rows. Each category in EngineProperties.MainProperties
 * gets a header, followed by its boolean rows and then its float rows, each bound to its data
 * object through dataSource. It has the same layout as the camera panel but is static and keeps no
 * state.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class EnginePropertiesPanelCreator
{
    /// <summary>
    /// Appends to root without clearing it, so calling this twice on the same container adds a
    /// second copy of every row.
    /// </summary>
    public static void SetupProperties(VisualElement root)
    {
        var categoryTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/CategorySeperator");
        var booleanTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/BooleanProperty");
        var floatValueTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/FloatProperty");

        foreach (var propertyCategory in EngineProperties.MainProperties)
        {
            var categoryElement = categoryTemplate.CloneTree();
            categoryElement.dataSource = propertyCategory;

            root.Add(categoryElement);

            foreach (var booleanProperty in propertyCategory.PropertyEnablers)
            {
                var propertyElement = booleanTemplate.CloneTree();
                propertyElement.dataSource = booleanProperty;

                root.Add(propertyElement);
            }

            foreach (var floatProperty in propertyCategory.PropertyValues)
            {
                var propertyElement = floatValueTemplate.CloneTree();
                propertyElement.dataSource = floatProperty;

                root.Add(propertyElement);
            }
        }
    }
}
