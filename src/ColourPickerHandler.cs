using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Colour picker bound to a UI Toolkit tree; hue is stored as the hue pointer's left offset (0..150
/// px), saturation, brightness and alpha as slider values on a 0..255 scale.
/// </summary>
public class ColourPickerHandler
{
    private VisualElement Rootelement;
    private VisualElement PreviewPanel;
    private Slider SaturationSlider;
    private Slider BrightnessSlider;
    private Slider TransparencySlider;
    private TextField ValueTextBox;
    private VisualElement ColorSliderPanel;
    private VisualElement ColorPointer;
    private VisualElement SaturationBrightnessPointer;
    private Button OkBut;
    private Button CancelBut;
    private bool ColorSliderStartDrag = false;
    private bool ColorBoxStartDrag = false;
    private Material material;
    private Color openingColour;
    private System.Action<Color> successCallBack;

    /// <summary>
    /// The callback is invoked on every colour change while editing, not only on OK, and the
    /// material is edited in place as the user drags; Cancel gives both the opening colour back.
    /// </summary>
    public ColourPickerHandler(VisualElement element, Material material, System.Action<Color> callBackOnSuccess)
    {
        Rootelement = element;
        this.material = material;
        openingColour = material.color;
        successCallBack = callBackOnSuccess;
        PreviewPanel = element.Q<VisualElement>("PreviewPanel");
        SaturationBrightnessPointer = element.Q<VisualElement>("SatBriPicker");
        SaturationSlider = element.Q<Slider>("SaturationSlider");
        BrightnessSlider = element.Q<Slider>("BrightnessSlider");
        TransparencySlider = element.Q<Slider>("TransparencySlider");
        ValueTextBox = element.Q<TextField>();
        ColorSliderPanel = element.Q<VisualElement>("ColourWheel");
        ColorPointer = element.Q<VisualElement>("Pointer");
        OkBut = element.Q<Button>("OkBut");
        CancelBut = element.Q<Button>("CancelBut");
        // Draw Spectrum and apply it as a background image
        Texture2D tex = CreateSpectrumTexture(150, 24);
        ColorSliderPanel.style.backgroundImage = new StyleBackground(tex);

        // Show Pointer when started
        ColorPointer.style.display = DisplayStyle.Flex;
        
        RegisterListeners();
        
        // Runs last because it calls ColorChanged, which reads the pointer and sliders and invokes
        // the callback once at construction.
        InitialiseColourWheel(material.color);
    }

    private void InitialiseColourWheel(Color color)
    {
        // Set Transparency Slider's value based on the Color's Alpha value
        // Alpha 0..1 maps to the 0..255 slider scale, e.g. 0.5 gives 127.5.
        TransparencySlider.SetValueWithoutNotify(color.a * 255f);

        // Set Colour Pointer position based on the colour
        ColorPointer.style.position = Position.Absolute;
        ColorPointer.style.left = GetXFromColor(color, 150);
        ColorPointer.style.display = DisplayStyle.Flex;

        // Set Brightness Slider position based on the maximum of R, G or B
        Color.RGBToHSV(color, out _, out float s, out float v);
        BrightnessSlider.SetValueWithoutNotify(v * 255f);
        SaturationSlider.SetValueWithoutNotify(s * 255f);

        // Set 2D spectrum Pointer position based on the Brightness and Saturation from the HSV values
        SaturationBrightnessPointer.style.position = Position.Absolute;
        SaturationBrightnessPointer.style.left = s * 150f;
        SaturationBrightnessPointer.style.top = (1f - v) * 150f;
        SaturationBrightnessPointer.style.display = DisplayStyle.Flex;

        // Rebuilds the preview texture and hex text from the restored state and pushes the colour
        // to the material and callback.
        ColorChanged();
    }

    public void Close()
    {
        UnregisterListeners();
    }

    // Register Event Listeners
    private void RegisterListeners()
    {
        // for bottom left box
        PreviewPanel.RegisterCallback<PointerDownEvent>(PreviewPanelPointerDown);
        PreviewPanel.RegisterCallback<PointerUpEvent>(PreviewPanelPointerUp);
        PreviewPanel.RegisterCallback<PointerMoveEvent>(PreviewPanelPointerMoved);
        // register for sliders
        TransparencySlider.RegisterValueChangedCallback(TransparencyChanged);
        BrightnessSlider.RegisterValueChangedCallback(BrightnessChanged);
        SaturationSlider.RegisterValueChangedCallback(SaturationChanged);

        // Move and release are registered on the root so a hue drag continues when the pointer
        // leaves the narrow spectrum strip.
        Rootelement.RegisterCallback<PointerMoveEvent>(ColorWheelMouseMoved);
        Rootelement.RegisterCallback<PointerUpEvent>(ColorWheelMouseReleased);

        ColorSliderPanel.RegisterCallback<PointerDownEvent>(ColorWheelMousePressed);
        ColorSliderPanel.RegisterCallback<PointerUpEvent>(ColorWheelMouseReleased);

        ValueTextBox.RegisterValueChangedCallback(HexValueChanged);

        OkBut.RegisterCallback<ClickEvent>(OkClicked);
        CancelBut.RegisterCallback<ClickEvent>(CancelClicked);
    }

    private void OkClicked(ClickEvent evt)
    {
        Color c = GetRGBA();
        // The confirmed colour is rebuilt from the controls rather than read from the material.
        successCallBack.Invoke(c);
        Close();
        Rootelement.style.display = DisplayStyle.None;
    }

    private void CancelClicked(ClickEvent evt)
    {
        ColorChanged(openingColour);
        Close();
        Rootelement.style.display = DisplayStyle.None;
    }

    private void PreviewPanelPointerMoved(PointerMoveEvent evt)
    {
        // pressedButtons is a bitmask; bit 1 is the left button, so releasing it outside the panel
        // also stops the drag here.
        if (ColorBoxStartDrag && (evt.pressedButtons & 1) != 0) // On Left Mouse button only
        {
            Vector3 pos = evt.localPosition;
            if (pos.x < 0) // Clamp Min
            {
                pos.x = 0;
            }

            if (pos.x > 150) // Clamp Max
            {
                pos.x = 150;
            }

            if (pos.y < 0) // Clamp Min
            {
                pos.y = 0;
            }

            if (pos.y > 150) // Clamp Max
            {
                pos.y = 150;
            }

            // Apply Position to Pointer Element (and show in case this is the first time clicking the area)
            SaturationBrightnessPointer.style.position = Position.Absolute;
            SaturationBrightnessPointer.style.left = pos.x;
            SaturationBrightnessPointer.style.top = pos.y;
            SaturationBrightnessPointer.style.display = DisplayStyle.Flex;

            // Update Brightness + Saturation sliders based on position
            // Subtract position from max (150-pos) to get a value relative to the bottom left (since slider is bottom-left origin)
            BrightnessSlider.SetValueWithoutNotify(255 * (1 - pos.y / 150));
            SaturationSlider.SetValueWithoutNotify(255 * pos.x / 150);

            ColorChanged();
        }
        else
        {
            ColorBoxStartDrag = false;
        }
    }

    private void PreviewPanelPointerUp(PointerUpEvent evt)
    {
        ColorBoxStartDrag = false;
    }

    private void PreviewPanelPointerDown(PointerDownEvent evt)
    {
        if (evt.button == 0) // on left mouse button only
        {
            ColorBoxStartDrag = true;
        }
    }

    private void HexValueChanged(ChangeEvent<string> evt)
    {
        // Only attempt to parse if a valid hex code (RGBA) is given (8 characters)
        if (evt.newValue.Count().Equals(8) && ColorUtility.TryParseHtmlString("#" + evt.newValue, out Color c))
        {
            // Reinitialising here rewrites the hex box without notify, so this handler does not
            // re-enter.
            InitialiseColourWheel(c);
        }
    }

    // Unregister Event Listeners
    private void UnregisterListeners()
    {
        PreviewPanel.UnregisterCallback<PointerDownEvent>(PreviewPanelPointerDown);
        PreviewPanel.UnregisterCallback<PointerUpEvent>(PreviewPanelPointerUp);
        PreviewPanel.UnregisterCallback<PointerMoveEvent>(PreviewPanelPointerMoved);

        TransparencySlider.UnregisterValueChangedCallback(TransparencyChanged);
        BrightnessSlider.UnregisterValueChangedCallback(BrightnessChanged);
        SaturationSlider.UnregisterValueChangedCallback(SaturationChanged);

        Rootelement.UnregisterCallback<PointerMoveEvent>(ColorWheelMouseMoved);
        Rootelement.UnregisterCallback<PointerUpEvent>(ColorWheelMouseReleased);

        ColorSliderPanel.UnregisterCallback<PointerDownEvent>(ColorWheelMousePressed);
        ColorSliderPanel.UnregisterCallback<PointerUpEvent>(ColorWheelMouseReleased);
        
        ValueTextBox.UnregisterValueChangedCallback(HexValueChanged);
        OkBut.UnregisterCallback<ClickEvent>(OkClicked);
        CancelBut.UnregisterCallback<ClickEvent>(CancelClicked);
    }


    private void SaturationChanged(ChangeEvent<float> evt)
    {
        SaturationChanged(evt.newValue);
    }

    private void BrightnessChanged(ChangeEvent<float> evt)
    {
        BrightnessChanged(evt.newValue);
    }

    private void TransparencyChanged(ChangeEvent<float> evt)
    {
        TransparencyChanged(evt.newValue);
    }

    private void ColorWheelMouseReleased(PointerUpEvent evt)
    {
        ColorSliderStartDrag = false;
    }

    private void ColorWheelMouseMoved(PointerMoveEvent evt)
    {
        if (ColorSliderStartDrag && (evt.pressedButtons & 1) != 0) // On Left Mouse button only
        {
            Vector3 pos = evt.localPosition;
            // localPosition is relative to the root, since this handler is on the root;
            // subtracting the panel's world offset converts it to panel space.
            pos.x -= ColorSliderPanel.worldBound.xMin - Rootelement.worldBound.xMin; // Position relative to panel

            if (pos.x < 0) // Clamp Min
            {
                pos.x = 0;
            }

            if (pos.x > 150) // Clamp Max
            {
                pos.x = 150;
            }

            // Apply Position to Pointer Element (and show as in case this is the first time clicking the panel)
            ColorPointer.style.position = Position.Absolute;
            ColorPointer.style.left = pos.x;
            ColorPointer.style.display = DisplayStyle.Flex;

            ColorChanged();
        }
        else
        {
            ColorSliderStartDrag = false;
        }
    }

    private float GetBrightness(Color color)
    {
        // Rec. 601 luma weights; the weights sum to 1, so white gives 1.
        return (0.299f * color.r) + (0.587f * color.g) + (0.114f * color.b);
    }

    private Color GetRGBA()
    {
        // Reads the resolved inline style, so the pointer's left must be set before this runs; the
        // constructor guarantees it through InitialiseColourWheel.
        float hue = ColorPointer.style.left.value.value;
        float v = BrightnessSlider.value / 255;
        float s = SaturationSlider.value / 255;
        Color c = Color.HSVToRGB(hue / 150, s, v);
        c.a = TransparencySlider.value / 255;
        return c;
    }


    private void SaturationChanged(float f)
    {
        SaturationBrightnessPointer.style.position = Position.Absolute;
        // Dividing by 256 rather than 255 leaves slider max 255 at about 149.4 px, not the panel
        // edge.
        SaturationBrightnessPointer.style.left = (f / 256) * 150;
        SaturationBrightnessPointer.style.display = DisplayStyle.Flex;
        ColorChanged();
    }

    private void BrightnessChanged(float f)
    {
        SaturationBrightnessPointer.style.position = Position.Absolute;
        SaturationBrightnessPointer.style.top = (1 - (f / 256)) * 150;
        SaturationBrightnessPointer.style.display = DisplayStyle.Flex;
        ColorChanged();
    }

    private void TransparencyChanged(float f)
    {
        ColorChanged();
    }

    private void ColorChanged()
    {
        ColorChanged(GetRGBA());
    }

    private void ColorWheelMousePressed(PointerDownEvent evt)
    {
        ColorSliderStartDrag = evt.button == 0;
    }

    private void ColorChanged(Color c)
    {
        ValueTextBox.SetValueWithoutNotify(ColorUtility.ToHtmlStringRGBA(c)); // Display as HTML for Hex Field (RRGGBBAA)
        // A new 150x150 texture is made on every change, including each pointer move while
        // dragging; the one it replaces is destroyed.
        Texture2D tex = CreateHueTexture(ColorPointer.style.left.value.value / 150, 150, 150); // 2D Spectrum for Preview Panel
        Texture2D old = PreviewPanel.style.backgroundImage.value.texture;
        PreviewPanel.style.backgroundImage = new StyleBackground(tex);
        if (old != null) Object.Destroy(old);
            
        material.color = c;
        successCallBack.Invoke(c);
    }
    
    private Texture2D CreateHueTexture(float hue, int width, int height)
    {
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear // Bilinear filtering to smooth out texture when stretched (due to low resolution)
        };

        for (var x = 0; x < width; x++)
        {
            // Dividing by width-1 makes the last column exactly 1; a width of 1 would divide by
            // zero.
            var sat = x / (float)(width - 1);
            for (var y = 0; y < height; y++)
            {
                // Texture row 0 is the bottom in Unity, so brightness rises upward, matching the
                // slider mapping in the drag handler.
                var bri = y / (float)(height - 1);
                var col = Color.HSVToRGB(hue, sat, bri);
                texture.SetPixel(x, y, col);
            }
        }

        texture.Apply();
        return texture;
    }
    
    Texture2D CreateSpectrumTexture(int width, int height)
    {
        Texture2D tex = new Texture2D(width, height);
        for(int x = 0; x < width; x++) {
            // Dividing by width keeps hue below 1, since hue 1 wraps to red, same as 0.
            Color col = Color.HSVToRGB((float)x / width, 1f, 1f);
            for(int y = 0; y < height; y++) {
                tex.SetPixel(x, y, col);
            }
        }
        tex.Apply();
        return tex;
    }
    
    private int GetXFromColor(Color color, int textureWidth)
    {
        Color.RGBToHSV(color, out var hue, out _, out _);
        
        return Mathf.RoundToInt(hue * textureWidth);
    }
}
