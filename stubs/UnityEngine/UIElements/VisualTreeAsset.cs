// Stand-in for UI Toolkit's VisualTreeAsset: a UXML document (Unity 6 syntax) read from Resources/<path>.uxml
// through Resources.Load<VisualTreeAsset>(path); Instantiate/CloneTree build its elements with their attributes, inline
// styles, <Bindings> (DataBinding), MultiColumnListView <Columns>, and Template/Instance. Unknown attributes are skipped;
// an unknown element type becomes a VisualElement (logged).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Unity.Properties;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        private static readonly Dictionary<string, Func<VisualElement>> s_Types = new Dictionary<string, Func<VisualElement>>
        {
            { "VisualElement", () => new VisualElement() },
            { "TemplateContainer", () => new TemplateContainer() },
            { "TextElement", () => new TextElement() },
            { "Label", () => new Label() },
            { "Button", () => new Button() },
            { "Image", () => new Image() },
            { "GroupBox", () => new GroupBox() },
            { "TextField", () => new TextField() },
            { "Toggle", () => new Toggle() },
            { "DropdownField", () => new DropdownField() },
            { "Slider", () => new Slider() },
            { "DoubleField", () => new DoubleField() },
            { "FloatField", () => new FloatField() },
            { "IntegerField", () => new IntegerField() },
            { "ProgressBar", () => new ProgressBar() },
            { "Foldout", () => new Foldout() },
            { "ScrollView", () => new ScrollView() },
            { "ListView", () => new ListView() },
            { "MultiColumnListView", () => new MultiColumnListView() },
            { "TreeView", () => new TreeView() },
            { "TabView", () => new TabView() },
            { "Tab", () => new Tab() },
        };

        private XElement m_Root;
        private string m_File;

        static VisualTreeAsset()
        {
            Resources.RegisterLoader(LoadFromResources);
        }

        /// <summary>The folder that holds Resources: the first parent of the working or base directory that has it.</summary>
        internal static string ProjectRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources")))
                    {
                        return d.FullName;
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }

        private static readonly Dictionary<string, VisualTreeAsset> s_Loaded = new Dictionary<string, VisualTreeAsset>();

        /// <summary>The asset at a Resources path, read once (as Unity, the same asset each time), or null if there is no file.</summary>
        private static VisualTreeAsset LoadFromResources(string path)
        {
            string file = Path.Combine(ProjectRoot(), "Resources", path + ".uxml");
            if (!s_Loaded.TryGetValue(file, out VisualTreeAsset asset) && File.Exists(file))
            {
                s_Loaded[file] = asset = FromFile(file);
            }
            return asset;
        }

        internal static VisualTreeAsset FromFile(string file)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.m_Root = XElement.Load(file);
            asset.m_File = file;
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        public void CloneTree(VisualElement target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            foreach (XElement child in m_Root.Elements())
            {
                Build(child, target);
            }
        }

        private void Build(XElement x, VisualElement parent)
        {
            string type = x.Name.LocalName;
            switch (type)
            {
                // These three are skipped in this stub, unlike Unity. Unity attaches the style
                // sheet a Style element names and applies an Instance's AttributeOverrides to its
                // template's elements. Here no element gets styles from a UXML style sheet, and
                // template instances keep the template's own attribute values.
                case "Style":
                case "Template":
                case "AttributeOverrides":
                    return;
                case "Bindings":
                    AddBindings(x, parent);
                    return;
                case "Columns":
                    if (parent is MultiColumnListView mc)
                    {
                        AddColumns(x, mc);
                    }
                    return;
            }
            VisualElement e;
            if (type == "Instance")
            {
                e = Instance(x);
            }
            else if (s_Types.TryGetValue(type, out Func<VisualElement> make))
            {
                e = make();
            }
            else
            {
                Debug.Log($"UXML {name}: unknown element type '{type}', made a VisualElement");
                e = new VisualElement();
            }
            ApplyAttributes(x, e);
            parent.Add(e);
            foreach (XElement child in x.Elements())
            {
                Build(child, e);
            }
        }

        private TemplateContainer Instance(XElement x)
        {
            string templateName = (string)x.Attribute("template");
            XElement decl = m_Root.Elements().FirstOrDefault(t => t.Name.LocalName == "Template" && (string)t.Attribute("name") == templateName);
            var container = new TemplateContainer(templateName);
            string src = (string)decl?.Attribute("src");
            if (src == null)
            {
                Debug.Log($"UXML {name}: no template '{templateName}'");
                return container;
            }
            string file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_File), src.Split('?')[0]));
            if (File.Exists(file))
            {
                FromFile(file).CloneTree(container);
            }
            else
            {
                Debug.Log($"UXML {name}: template file '{src}' not found");
            }
            return container;
        }

        private static void AddBindings(XElement x, VisualElement e)
        {
            foreach (XElement b in x.Elements().Where(b => b.Name.LocalName == "DataBinding"))
            {
                string property = (string)b.Attribute("property");
                if (string.IsNullOrEmpty(property))
                {
                    continue;
                }
                string mode = (string)b.Attribute("binding-mode");
                e.SetBinding(property, new DataBinding
                {
                    dataSourcePath = new PropertyPath((string)b.Attribute("data-source-path")),
                    bindingMode = mode != null && Enum.TryParse(mode, out BindingMode m) ? m : BindingMode.TwoWay,
                });
            }
        }

        private static void AddColumns(XElement x, MultiColumnListView view)
        {
            foreach (XElement c in x.Elements().Where(c => c.Name.LocalName == "Column"))
            {
                var column = new Column
                {
                    name = (string)c.Attribute("name"),
                    title = (string)c.Attribute("title"),
                    bindingPath = (string)c.Attribute("binding-path"),
                    stretchable = (string)c.Attribute("stretchable") == "true",
                };
                if (InlineStyle.ParseValue(typeof(StyleLength), (string)c.Attribute("width") ?? "") is StyleLength w)
                {
                    column.width = w.value;
                }
                view.columns.Add(column);
            }
        }

        private void ApplyAttributes(XElement x, VisualElement e)
        {
            // choices and the range first, so a value or index given with them can be taken
            foreach (XAttribute a in x.Attributes().OrderBy(a => a.Name.LocalName == "choices" ? 0 : a.Name.LocalName.EndsWith("-value") && a.Name.LocalName != "value" ? 1 : 2))
            {
                string attr = a.Name.LocalName, value = a.Value;
                switch (attr)
                {
                    case "name":
                        e.name = value;
                        break;
                    case "class":
                        foreach (string c in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            e.AddToClassList(c);
                        }
                        break;
                    case "style":
                        e.inlineStyle.Apply(value);
                        break;
                    case "choices":
                        if (e is DropdownField d)
                        {
                            d.choices = value.Split(',').Select(s => s.Trim()).ToList();
                        }
                        break;
                    case "enabled":
                        e.SetEnabled(value != "false");
                        break;
                    case "readonly":
                    case "is-read-only":
                        if (e is TextField tf)
                        {
                            tf.isReadOnly = value == "true";
                        }
                        break;
                    case "data-source-path":
                        e.dataSourcePath = new PropertyPath(value);
                        break;
                    default:
                        SetProperty(e, attr, value);
                        break;
                }
            }
        }

        /// <summary>Sets the element property named like the attribute (kebab-case to camelCase), if there is one.</summary>
        private void SetProperty(VisualElement e, string attr, string value)
        {
            string[] parts = attr.Split('-');
            string prop = parts[0] + string.Concat(parts.Skip(1).Select(p => p.Length > 0 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : ""));
            PropertyInfo p = null;
            for (Type t = e.GetType(); p == null && t != null; t = t.BaseType)
            {
                p = t.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            if (p == null || !p.CanWrite)
            {
                return;
            }
            object converted = null;
            if (p.PropertyType == typeof(bool))
            {
                converted = value == "true";
            }
            else if (!BindingUtil.TryConvert(value, p.PropertyType, out converted))
            {
                Debug.Log($"UXML {name}: cannot set {attr}=\"{value}\" on {e.GetType().Name}");
                return;
            }
            try
            {
                p.SetValue(e, converted);
            }
            catch (TargetInvocationException ex)
            {
                Debug.Log($"UXML {name}: {attr}=\"{value}\" on {e.GetType().Name}: {ex.InnerException?.Message}");
            }
        }
    }
}
