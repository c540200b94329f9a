/*
 * Turns pointer input on the main layout into panel resizing, panel collapse and shrink, and
 * camera and selection actions in the 3D scene. A scene drag runs through shared state: a press
 * arms a drag with a can…Drag flag and records the start position, moves set the matching
 * is…Dragging flag and rotate, pan or grow a selection rectangle, and the release either selects,
 * zooms, opens a context menu or resets the camera before clearing the flags. Bottom and right
 * resizers keep their own dragging flags, and the move handlers of the scene, bottom and right
 * areas forward to each other so that a drag carries on when the pointer crosses into a
 * neighbouring area. OnGUI draws the selection rectangle from the same positions that the release
 * later uses to select objects.
 */
using ALMACore.HaulNet.MineplanConnector;
using ALMACore.HaulNet.Optimiser;
using System;
using System.Linq;
using ALMACore.HaulNet.MineplanReader;
using ALMACore.HaulNet.Visualiser;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using static MainUI.OnSelectOptions;
using static ALMACore.HaulNet.Visualiser.MenuController;

public partial class MainUI : MonoBehaviour
{

    //================================left========================

    private void MainLeftUncheckParentFoldouts(Toggle exception)
    {
        // Every parent toggle other than exception is unchecked through SetValueWithoutNotify, so
        // no change callback runs, and its child panel is hidden because ToggleVisibility with
        // true sets display to None; the exception toggle and its panel are left as they are.
        if (!MainLeftParentHomeToggle.Equals(exception))
        {
            MainLeftParentHomeToggle.SetValueWithoutNotify(false);
            ToggleVisibility(MainLeftChildrenElementHomePanel, true);
        }

        if (!MainLeftParentSimulatorToggle.Equals(exception))
        {
            MainLeftParentSimulatorToggle.SetValueWithoutNotify(false);
            ToggleVisibility(MainLeftChildrenElementSimulatorPanel, true);
        }

        if (!MainLeftParentMineplanToggle.Equals(exception))
        {
            MainLeftParentMineplanToggle.SetValueWithoutNotify(false);
            ToggleVisibility(MainLeftChildrenElementMinePlanPanel, true);
        }

        if (!MainLeftParentTcoToggle.Equals(exception))
        {
            MainLeftParentTcoToggle.SetValueWithoutNotify(false);
            ToggleVisibility(MainLeftChildrenElementTCOPanel, true);
        }

        if (!MainLeftParentDigitaltwinToggle.Equals(exception))
        {
            MainLeftParentDigitaltwinToggle.SetValueWithoutNotify(false);
            ToggleVisibility(MainLeftChildrenElementDigitalPanel, true);
        }
    }
    

    //========================bottom=============================

    private void OnMainBottomResizedClicked(PointerDownEvent evt)
    {
        // Only the left button starts a resize, but any press on the resizer clears the scene's
        // selection and drag flags, so later moves are not taken as a scene drag.
        if (evt.button == 0)
        {
            // Left mouse button
            mainBottomResizerDragging = true;
        }
        mainMiddleCanShowSelection = false;
        isMainMiddleMouse0Dragging = false;
        isMainMiddleMouse1Dragging = false;
        isMainMiddleMouse2Dragging = false;
    }

    private void OnMainBottomResizedReleased(PointerUpEvent evt)
    {
        // Ends the resize whichever button is released.
        mainBottomResizerDragging = false;
    }

    private void OnMainBottomResizedMoved(PointerMoveEvent evt)
    {
        EnableMouseToChartCanvas(false);
        // During a scene drag and with no resize running, a move over the resizer is passed to
        // HandleMouseMoved so that the rotate, pan or selection drag continues.
        if (!mainBottomResizerDragging && !mainRightResizerDragging)
        {
            
            if (isMainMiddleMouse0Dragging
                || isMainMiddleMouse1Dragging
                || isMainMiddleMouse2Dragging)
            {
                HandleMouseMoved(evt);
                return;
            }
        }
        
        if (mainBottomResizerDragging)
        {
            //Resizer is being dragged
            //resize the element proportional to the delta
            if ((evt.pressedButtons & 1) != 0)
            {
                // Dragging upward gives a negative delta.y, which makes the panel taller: a height
                // of 200 with delta.y of -10 gives 210.
                Vector3 delta = evt.deltaPosition;
                float newHeight = MainBottomElement.worldBound.height - delta.y;

                // The panel cannot be dragged shorter than its tab header, and the pixel height is
                // also floored at 5.
                if (newHeight >= MainBottomTabViewHeader.worldBound.height)
                {
                    MainBottomElement.style.height = new StyleLength(new Length(Math.Max(5f, newHeight), LengthUnit.Pixel));
                }
                
            } else
            {
                // The left button is no longer held although no release ended the drag, so the
                // resize is ended here.
                mainBottomResizerDragging = false;
            }
        }
    }

    //==============================right=========================

    private void OnMainRightResizedClicked(PointerDownEvent evt)
    {
        if (evt.button == 0)
        {
            // Left mouse button
            mainRightResizerDragging = true;
        }
        mainMiddleCanShowSelection = false;
        isMainMiddleMouse0Dragging = false;
        isMainMiddleMouse1Dragging = false;
        isMainMiddleMouse2Dragging = false;
    }

    private void OnMainRightResizedMoved(PointerMoveEvent evt)
    {
        EnableMouseToChartCanvas(false);
        // As for the bottom resizer, a running scene drag takes this move when no resize is
        // active.
        if (!mainBottomResizerDragging && !mainRightResizerDragging)
        {
            if (isMainMiddleMouse0Dragging
                || isMainMiddleMouse1Dragging
                || isMainMiddleMouse2Dragging)
            {
                HandleMouseMoved(evt);
                return;
            }
        }

        if (mainRightResizerDragging)
        {
            //Extended layout is being dragged
            //resize the element proportional to the delta
            if ((evt.pressedButtons & 1) != 0)
            {
                Vector3 delta = evt.deltaPosition;
                // Dragging left gives a negative delta.x and widens the right panel: a width of
                // 300 with delta.x of -20 gives 320.
                float newWidth = MainRightElement.worldBound.width - delta.x;

                // Widths below 32 pixels are refused, so the panel keeps its last width instead of
                // shrinking further.
                if (newWidth >= 32f)
                {
                    MainRightElement.style.width = new StyleLength(new Length(Math.Max(5f, newWidth), LengthUnit.Pixel));
                }

            }
            else
            {
                // The left button is no longer held, so the resize ends even without a release
                // event here.
                mainRightResizerDragging = false;
            }
        }
    }

    private void OnMainRightResizedReleased(PointerUpEvent evt)
    {
        mainRightResizerDragging = false;
    }

    //=======================Middle-space======================
    private void OnMainLeftEmptySpaceWheel(WheelEvent evt)
    {
        // The empty area of the left column acts as part of the 3D scene, so wheel, move, press
        // and release there all go to the shared scene handlers.
        HandleMouseWheel(evt);
    }

    private void OnMainLeftEmptySpaceMoved(PointerMoveEvent evt)
    {
        HandleMouseMoved(evt);
    }

    private void OnMainLeftEmptySpaceClicked(PointerDownEvent evt)
    {
        HandleMousePressed(evt);
    }

    private void OnMainLeftEmptySpaceReleased(PointerUpEvent evt)
    {
        HandleMouseReleased(evt);

    }

    private void OnMainRightClicked(PointerDownEvent evt)
    {
    }

    private void OnMainRightMoved(PointerMoveEvent evt)
    {
        // A running scene drag takes priority; otherwise a resize that is in progress keeps
        // working while the pointer is over the right panel.
        EnableMouseToChartCanvas(false);
        if (isMainMiddleMouse0Dragging
            || isMainMiddleMouse1Dragging
            || isMainMiddleMouse2Dragging)
        {
            HandleMouseMoved(evt);
            return;
        } 
        
        if(mainBottomResizerDragging)
        {
            OnMainBottomResizedMoved(evt);
        } else if(mainRightResizerDragging)
        {
            OnMainRightResizedMoved(evt);
        }
    }

    private void OnMainBottomClicked(PointerDownEvent evt)
    {
        // A press inside the bottom panel cancels any scene selection or drag, so using the
        // panel's own controls cannot start or continue one.
        mainMiddleCanShowSelection = false;
        isMainMiddleMouse0Dragging = false;
        isMainMiddleMouse1Dragging = false;
        isMainMiddleMouse2Dragging = false;
    }

    private void OnMainBottomMoved(PointerMoveEvent evt)
    {
        // Same forwarding as OnMainRightMoved, so scene drags and resizes carry on while the
        // pointer is over the bottom panel.
        if (isMainMiddleMouse0Dragging
            || isMainMiddleMouse1Dragging
            || isMainMiddleMouse2Dragging)
        {
            HandleMouseMoved(evt);
            return;
        }

        if (mainBottomResizerDragging)
        {
            OnMainBottomResizedMoved(evt);
        }
        else if (mainRightResizerDragging)
        {
            OnMainRightResizedMoved(evt);
        }
    }

    //=========================collapse/shrink===========================

    private void ToggleCollapseChildElements(VisualElement parent, bool collapse)
    {
        // Every element matched by the almaCollapsible class is hidden when collapse is true and
        // set to Flex otherwise.
        UQueryBuilder<VisualElement> collapsibleElements = parent
            .Query(className: "almaCollapsible");
        foreach (var visualElement in collapsibleElements.ToList())
        {
            ToggleVisibility(visualElement, collapse);
        }
    }

    private void ToggleShrinkChildElements(VisualElement parent, bool collapse)
    {
        // Same as ToggleCollapseChildElements, but for the almaShrinkable class, so shrinking and
        // collapsing hide separate sets of elements.
        UQueryBuilder<VisualElement> shrinkablelements = parent
            .Query(className: "almaShrinkable");
        foreach (var visualElement in shrinkablelements.ToList())
        {
            ToggleVisibility(visualElement, collapse);
        }
    }

    private void ToggleVisibility(VisualElement element, bool collapse)
    {
        // True removes the element from layout; false always restores Flex, whatever display value
        // it had before.
        element.style.display = collapse ? DisplayStyle.None : DisplayStyle.Flex;
    }

    private void ToggleCollapseMainBottom()
    {
        // The flag flips first so that the children follow the new state. Collapsing stores the
        // current height, then sets the panel to the header height and hides the resizer;
        // expanding brings the stored height back.
        collapsedMainBottom = !collapsedMainBottom;
        ToggleCollapseChildElements(MainBottomElement, collapsedMainBottom);
        if (collapsedMainBottom)
        {
            MainBottomElementHeight = MainBottomElement.worldBound.height;
            MainBottomElement.style.height = MainBottomTabViewHeader.worldBound.height;
            MainBottomResizer.style.display = DisplayStyle.None;
            MainBottomTabView.AddToClassList("almaTabViewHidden");
        }
        else
        {
            // The restored height is at least 24 pixels: a stored 10 comes back as 24, and a
            // stored 180 comes back as 180.
            MainBottomElement.style.height = new StyleLength(new Length(Math.Max(24f, MainBottomElementHeight), LengthUnit.Pixel));
            MainBottomResizer.style.display = DisplayStyle.Flex;
            MainBottomTabView.RemoveFromClassList("almaTabViewHidden");
        }
    }

    private void OnMainRightResized(GeometryChangedEvent evt)
    {
        // Charts are not resized here; the flag only marks them for the code that reads
        // resizeXChartsPending.
        resizeXChartsPending = true;
    }

    private void OnMainBottomResized(GeometryChangedEvent evt)
    {
        // The left column is made to end where the bottom panel begins, so it follows every resize
        // or collapse of the bottom panel.
        UpdateMainLeftHeight(MainBottomElement.worldBound.yMin);
        resizeXChartsPending = true;
    }

    private void UpdateMainLeftHeight(float endPos)
    {
        // The height is the distance from the column's top to endPos: a top of 40 and an endPos of
        // 600 give 560 pixels, and no lower bound is applied.
        float beginPos = MainLeftElement.worldBound.yMin;
        MainLeftElement.style.height = new StyleLength(new Length(endPos - beginPos, LengthUnit.Pixel));
    }

    private void ToggleCollapseMainLeft()
    {
        collapsedMainLeft = !collapsedMainLeft;
        ToggleCollapseChildElements(MainLeftElement, collapsedMainLeft);
        
        // The origin at 50% by 50% makes the button turn about its own centre, 180 degrees while
        // collapsed and 0 otherwise.
        collapseMainLeftButton.style.transformOrigin = new StyleTransformOrigin( new TransformOrigin(  new Length(50, LengthUnit.Percent), new Length(50, LengthUnit.Percent)));
        collapseMainLeftButton.style.rotate = new StyleRotate(new Rotate( new Angle(collapsedMainLeft ? 180 : 0)));
    }

    private void ToggleShrinkMainLeft()
    {
        // Works like ToggleCollapseMainLeft, with its own flag, class and button.
        shrinkedMainLeft = !shrinkedMainLeft;
        ToggleShrinkChildElements(MainLeftElement, shrinkedMainLeft);
        
        shrinkMainLeftButton.style.transformOrigin = new StyleTransformOrigin( new TransformOrigin(  new Length(50, LengthUnit.Percent), new Length(50, LengthUnit.Percent)));
        shrinkMainLeftButton.style.rotate = new StyleRotate(new Rotate( new Angle(shrinkedMainLeft ? 180 : 0)));
    }

    //=========================handle mouse events in the 3d scene================
    // For mapping 0 to either 1 or 2
    private int GetEffectiveMouseButton(int button)
    {
        // Only button 0 is remapped, according to CurrentMouse1Mode: None, ZoomIn and ZoomOut keep
        // it at 0, Rotate makes it 1 and Pan makes it 2. Buttons 1 and 2, and button 0 in any
        // other mode, are returned unchanged.
        if (button == 0)
        {
            if (CurrentMouse1Mode == Mouse1AlternativeMode.None
                || CurrentMouse1Mode == Mouse1AlternativeMode.ZoomIn
                || CurrentMouse1Mode == Mouse1AlternativeMode.ZoomOut)
            {
                return 0;
            }   
        } 
        
        if (button == 0 && CurrentMouse1Mode == Mouse1AlternativeMode.Rotate)
        {
            return 1;
        }
        
        if (button == 0 && CurrentMouse1Mode == Mouse1AlternativeMode.Pan)
        {
            return 2;
        }

        return button;
    }

    // For mapping 0 to either 1 or 2
    private int GetEffectiveMouseButtonDragged(int pressedButtons)
    {
        // Reads the pressedButtons bitmask of a move event. Without the left bit it returns -1, so
        // right or middle drags are recognised only by their own bits in HandleMouseMoved. With
        // the left bit set, it maps by mode as GetEffectiveMouseButton does, and gives -1 for any
        // mode not listed.
        if ((pressedButtons & 1) == 0)
        {
            return -1;
        }

        if (CurrentMouse1Mode == Mouse1AlternativeMode.None 
            || CurrentMouse1Mode == Mouse1AlternativeMode.ZoomIn 
            || CurrentMouse1Mode == Mouse1AlternativeMode.ZoomOut)
        {
            return 0;
        }

        if (CurrentMouse1Mode == Mouse1AlternativeMode.Rotate)
        {
            return 1;
        }

        if (CurrentMouse1Mode == Mouse1AlternativeMode.Pan)
        {
            return 2;
        }

        return -1;
    }
    
    private async void HandleMousePressed(PointerDownEvent evt)
    {
        // Each press starts with no active drag. The can…Drag flags set below only allow a drag;
        // HandleMouseMoved sets the is…Dragging flags once the pointer actually moves.
        isMainMiddleMouse0Dragging = false;
        isMainMiddleMouse1Dragging = false;
        isMainMiddleMouse2Dragging = false;
        
        if (AlmaModalWizardManager.IsWizardOpen) return;
        if (cursorInsideGizmo) return;

        Vector2 mousePos = evt.position;

        int effectiveButton = GetEffectiveMouseButton(evt.button);

        // A physical left press that is not remapped arms a possible rectangle selection, and the
        // rectangle is allowed only while no select option is active.
        if (evt.button == 0 // no virtual mapping for left mouse button
            && effectiveButton == 0) // left mouse button
        {
            if (almaManager?.CurrentSelectOptions == OnSelectOptions.None) 
            {
                mainMiddleCanShowSelection = true;
            } 
            initialMouse0Position = mousePos;
            canMainMiddleMouse0Drag = true;
        }
        else if (evt.button == 1 || effectiveButton == 1) // right mouse button
        {
            // Reached by a real right press, or by a left press in Rotate mode.
            initialMouse1Position = mousePos;
            lastMouse1PositionDuringDrag = initialMouse1Position;
            canMainMiddleMouse1Drag = true;

            // Calculate mouse ray for rotation
            if (!CameraUiProperties.mouse1RotateAtCamera.Value)
            {
                // The panel's y grows downward, so it is flipped against Screen.height. With no
                // hits from GetSurfaceHits the pivot is reset, with exactly one hit the pivot is
                // that point, and with more than one it is set from the ray.
                float height = Screen.height;
                Vector2 localMousePos = new Vector2(evt.localPosition.x, height - evt.localPosition.y);

                (RaycastHit[] hits, Ray mouseRay) = GetSurfaceHits(localMousePos);

                if (hits == null)
                {
                    CameraController.ResetRotationPivotPoint();
                }
                else if (hits.Length == 1)
                {
                    CameraController.SetRotationPivotPoint(hits[0].point);
                } else
                {
                    CameraController.SetRotationPivotPoint(mouseRay);
                }
            }
            
            mainMiddleCanShowSelection = false;
        }
        else if (evt.button == 2 || effectiveButton == 2) // middle mouse button
        {
            // Reached by a real middle press, or by a left press in Pan mode. Unless
            // mouse3PanAtCamera is set, the pivot is chosen from surface hits in the same three
            // cases as for rotation.
            initialMouse2Position = mousePos;
            canMainMiddleMouse2Drag = true;
            lastMouse2PositionDuringDrag = initialMouse2Position;

            if (!CameraUiProperties.mouse3PanAtCamera.Value)
            {
                float height = Screen.height;
                Vector2 localMousePos = new Vector2(evt.localPosition.x, height - evt.localPosition.y);

                (RaycastHit[] hits, Ray mouseRay) = GetSurfaceHits(localMousePos);

                if (hits == null)
                {
                    CameraController.ResetRotationPivotPoint();
                }
                else if (hits.Length == 1)
                {
                    CameraController.SetRotationPivotPoint(hits[0].point);
                } else
                {
                    CameraController.SetRotationPivotPoint(mouseRay);
                }
            }
            mainMiddleCanShowSelection = false;
        }

        // Any press closes an open context menu and cancels a pending selection rectangle.
        if (showContextMenu)
        {
            disableContextMenus();
        }

        showContextMenu = false;
        mainMiddleShowSelectionWindow = false;
        
        // Without an armed rotate or pan the pivot is removed. Because the method is async void,
        // this finishes after the event handler has returned.
        if (!canMainMiddleMouse1Drag && !canMainMiddleMouse2Drag)
        {
            await almaManager.RemoveRotationPivot();
        }
    }

    private async void HandleMouseMoved(PointerMoveEvent evt)
    {
        EnableMouseToChartCanvas(false);
        if (AlmaModalWizardManager.IsWizardOpen) return;

        // Because this comes before the gizmo check, a resize drag continues even while
        // cursorInsideGizmo is set.
        if (mainBottomResizerDragging)
        {
            OnMainBottomResizedMoved(evt);
        } else if (mainRightResizerDragging)
        {
            OnMainRightResizedMoved(evt);
        }

        if (cursorInsideGizmo) return;

        // This runs on every move that has no rotate or pan armed, not only on release.
        if (!canMainMiddleMouse1Drag && !canMainMiddleMouse2Drag)
        {
            await almaManager.RemoveRotationPivot();
        }

        Vector2 mousePos = evt.position;

        int effectiveButton = GetEffectiveMouseButtonDragged(evt.pressedButtons);

        // A left drag only tracks the selection rectangle and returns early, so it never falls
        // into the rotate or pan branches, even if other buttons are held too.
        if ((evt.pressedButtons & 1) != 0 && effectiveButton == 0) // left mouse button
        {
            if (canMainMiddleMouse0Drag)
            {
                // Starting a selection disarms rotate and pan for the rest of this press.
                canMainMiddleMouse1Drag = false;
                canMainMiddleMouse2Drag = false;

                if (mainMiddleCanShowSelection)
                {
                    isMainMiddleMouse0Dragging = true;

                    isMainMiddleMouse1Dragging = false;
                    isMainMiddleMouse2Dragging = false;

                    lastMouse0PositionDuringDrag = mousePos;
                    // The rectangle shows only after the pointer is more than
                    // minMouse0DragForRectangleEnable from the press point. Moving back within
                    // that distance hides it again, and a release with it hidden is then handled
                    // as a click.
                    bool crossesMinimumThreshold = (lastMouse0PositionDuringDrag - initialMouse0Position).magnitude
                                                   > minMouse0DragForRectangleEnable;
                    if (crossesMinimumThreshold)
                    {
                        mainMiddleShowSelectionWindow = true;
                    }
                    else
                    {
                        mainMiddleShowSelectionWindow = false;
                    }
                }
            }

            return;
        }
        else if ((evt.pressedButtons & 2) != 0 || effectiveButton == 1) // right mouse button
        {
            // Covers a held right button, or a left button in Rotate mode. The first move only
            // records the position and marks the drag active; each later move rotates by the
            // previous position minus the current one, so going from (100,50) to (110,48) rotates
            // by (-10,2).
            if (canMainMiddleMouse1Drag)
            {
                canMainMiddleMouse0Drag = false;
                canMainMiddleMouse2Drag = false;

                if (isMainMiddleMouse1Dragging)
                {
                    CameraController.RotateByMouse(lastMouse1PositionDuringDrag - mousePos);
                }

                lastMouse1PositionDuringDrag = mousePos;

                isMainMiddleMouse0Dragging = false;
                isMainMiddleMouse1Dragging = true;
                isMainMiddleMouse2Dragging = false;
            }
        }
        else if ((evt.pressedButtons & 4) != 0 || effectiveButton == 2) // middle mouse button
        {
            // Panning follows the same first-move rule as rotation, using the position difference
            // between moves.
            if (canMainMiddleMouse2Drag)
            {
                canMainMiddleMouse0Drag = false;
                canMainMiddleMouse1Drag = false;

                if (isMainMiddleMouse2Dragging)
                {
                    CameraController.PanByMouse(lastMouse2PositionDuringDrag - mousePos);
                }

                lastMouse2PositionDuringDrag = mousePos;

                isMainMiddleMouse0Dragging = false;
                isMainMiddleMouse1Dragging = false;
                isMainMiddleMouse2Dragging = true;
            }
        } else
        {
            // Reset all flags
            canMainMiddleMouse0Drag = false;
            canMainMiddleMouse1Drag = false;
            canMainMiddleMouse2Drag = false;
        }
    }

    private async void HandleMouseReleased(PointerUpEvent evt)
    {
        
        if (!canMainMiddleMouse1Drag && !canMainMiddleMouse2Drag)
        {
            await almaManager.RemoveRotationPivot();
        }

        // The armed flags are cleared before the wizard and gizmo checks, so any release ends
        // them. The is…Dragging flags are cleared only at the end, so they stay set if the method
        // returns early.
        canMainMiddleMouse0Drag = false;
        canMainMiddleMouse1Drag = false;
        canMainMiddleMouse2Drag = false;
        
        if (AlmaModalWizardManager.IsWizardOpen) return;

        int effectiveButton = GetEffectiveMouseButton(evt.button);

        if (cursorInsideGizmo) return;

        if (evt.button == 0 // no virtual mapping for left mouse button
            && effectiveButton == 0) // left mouse button
        {
            // A drag that passed the threshold becomes a rectangle selection instead of a click.
            if (mainMiddleShowSelectionWindow)
            {
                mainMiddleShowSelectionWindow = false;
                mainMiddleCanShowSelection = false;

                // Both corners become fractions of the root bounds with y inverted, so (0,0) is
                // bottom-left. With bounds at (0,0) sized 1000 by 500, the point (250,100) becomes
                // (0.25,0.8).
                Rect bounds = root.worldBound;
                Vector2 start = new Vector2(
                    (initialMouse0Position.x - bounds.x) / bounds.width,
                    1f - (initialMouse0Position.y - bounds.y) / bounds.height
                );

                Vector2 end = new Vector2(
                    (lastMouse0PositionDuringDrag.x - bounds.x) / bounds.width,
                    1f - (lastMouse0PositionDuringDrag.y - bounds.y) / bounds.height
                );


                Rect selectionRect = GetSelectionRect(start, end);
                // Without an assigned camera the rectangle is dropped and nothing is selected.
                if (AssignedCamera != null)
                {
                    await almaManager.callSelectObjects(AssignedCamera, selectionRect, SelectionFromTopLeft);
                }

            }
            else if (CurrentMouse1Mode == Mouse1AlternativeMode.ZoomIn || CurrentMouse1Mode == Mouse1AlternativeMode.ZoomOut)
            {
                // A click in a zoom mode moves the camera as one wheel step does, toward the cursor.
                Vector2 offsetFromCentre = GetOffsetFromCentre(evt.position, MainMiddleElement.worldBound);
                // The panel's y grows downward, so it is negated to make upward positive.
                offsetFromCentre.y = -offsetFromCentre.y;
                // ZoomIn moves forward by one step and ZoomOut by minus one.
                CameraController.MoveForward(CurrentMouse1Mode == Mouse1AlternativeMode.ZoomIn ? 1f : -1f, offsetFromCentre);
            }
            else
            {
                // A plain left click selects the object under the cursor, with y flipped into
                // screen coordinates.
                float height = Screen.height;
                Vector2 pos = new Vector2(evt.localPosition.x, height - evt.localPosition.y);
                
                PerformWorldObjectSelection(pos);
            }
        }
        else if (evt.button == 1 || effectiveButton == 1) // right mouse button
        {
            // A right release without a rotate drag opens a context menu chosen from the current
            // selection: only locations gives Location, only nodes gives Node, any segments give
            // Segment, and anything else gives Surface, including an empty selection or locations
            // mixed with nodes.
            if (!isMainMiddleMouse1Dragging)
            {
                initialMouse1Position = evt.position;

                // Determine what to display on the context menu
                var selected = almaManager.GetSelectedObjects();
                int numLocations = selected.Locations.Length;
                int numSegments = selected.Segments.Length;
                int numNodes = selected.Nodes.Length;
                
                if (numLocations > 0 && numSegments == 0 && numNodes == 0) // location clicked - show location context menu
                {
                    currentContext = ContextMenuWorldSelectType.Location;
                }
                else if (numLocations == 0 && numSegments == 0 && numNodes > 0) // only one or more nodes are clicked (no lines) - show Node contextmenu
                {
                    currentContext = ContextMenuWorldSelectType.Node;
                }
                else if (numSegments > 0) // something with linesclicked- show segment contextmenu
                {
                    currentContext = ContextMenuWorldSelectType.Segment;
                } else
                {
                    currentContext = ContextMenuWorldSelectType.Surface;
                }
                showContextAt(initialMouse1Position);
            }
        } else if (evt.button == 2) // middle mouse button
        {
            // Check for double-click
            const float doubleClickThreshold = 0.25f; // seconds
            // Only the physical middle button is checked, so a left release in Pan mode never
            // counts. Two releases within 0.25 seconds of Time.time, which is scaled game time,
            // reset the view; the time is stored on every release, so a third quick release resets
            // again.
            if ((Time.time - lastMouse2ClickTime) < doubleClickThreshold)
            {
                almaManager.ResetCameraView();
            }
            lastMouse2ClickTime = Time.time;
        }
        
        // Drag states end here only when no early return happened above.
        isMainMiddleMouse0Dragging = false;
        isMainMiddleMouse1Dragging = false;
        isMainMiddleMouse2Dragging = false;
    }

    private void HandleMouseWheel(WheelEvent evt)
    {
        // The camera moves by minus the wheel's vertical delta, toward the cursor's normalised
        // offset from the scene centre; y is negated because panel y grows downward.
        if (CameraController == null) return;

        Vector2 mousePosition = evt.mousePosition;
        Vector2 offsetFromCentre = GetOffsetFromCentre(mousePosition, MainMiddleElement.worldBound);
        offsetFromCentre.y = -offsetFromCentre.y;

        float scrollDelta = evt.delta.y;
        CameraController.MoveForward(-scrollDelta, offsetFromCentre);
    }
    
    /// <summary>
    /// Returns the normalised offset of the mouse position from the centre of the element.
    /// </summary>
    /// <param name="mousePosition">The mouse position in panel space.</param>
    /// <param name="elementBounds">The element.worldBound.</param>
    /// <returns>A normalised offset vector in the range [-1, 1].</returns>
    private Vector2 GetOffsetFromCentre(Vector2 mousePosition, Rect elementBounds)
    {
        // With bounds at (100,0) sized 400 by 200 and the mouse at (400,50), the centre is
        // (300,100) and the offset (100,-50), which gives (0.5,-0.5).
        Vector2 centre = elementBounds.position + elementBounds.size * 0.5f;
        Vector2 offset = mousePosition - centre;
        Vector2 normalisedOffset = new Vector2(
            offset.x / (elementBounds.width * 0.5f),
            offset.y / (elementBounds.height * 0.5f)
        );
        // The clamp works per component, so a point outside the element gives at most 1 in size on
        // each axis.
        return Vector2.Max(Vector2.Min(normalisedOffset, Vector2.one), -Vector2.one);
    }

    public void disableContextMenus()
    {
        // All four menus are hidden, whichever one is showing.
        showContextMenu = false;
        
        // Context menu
        pointContextMenu.style.display = DisplayStyle.None;
        segmentContextMenu.style.display = DisplayStyle.None;
        locationContextMenu.style.display = DisplayStyle.None;
        worldContextMenu.style.display = DisplayStyle.None;
    }

    private void showContextAt(Vector2 mousePos)
    {
        // The flag is set first and cleared again for None or an unknown context. Node, Segment
        // and Location menus run their Prepare…ContextMenu call before being placed; the Surface
        // menu is shown as it is.
        showContextMenu = true;
    
        switch (currentContext)
        {
            case ContextMenuWorldSelectType.Node:
            {
                PreparePointContextMenu();
                showContextAt(pointContextMenu, mousePos);
                break;
            }
            case ContextMenuWorldSelectType.Segment:
            {
                PrepareSegmentContextMenu();
                showContextAt(segmentContextMenu, mousePos);
                break;
            }
            case ContextMenuWorldSelectType.Location:
            {
                PrepareLocationContextMenu();
                showContextAt(locationContextMenu, mousePos);
                break;
            }
            case ContextMenuWorldSelectType.Surface:
            {
                showContextAt(worldContextMenu, mousePos);
                break;
            }
            case ContextMenuWorldSelectType.None:
            default:
            {
                showContextMenu = false;
                disableContextMenus();
                break;
            }
        }
    }

    private void showContextAt(VisualElement contextMenu, Vector2 mousePos)
    {
        // The menu's top-left corner is placed at the cursor, relative to the scene panel: a
        // cursor at (500,300) with the panel at (200,100) gives left 300 and top 200.
        if (contextMenu != null)
        {
            // Get window position
            Rect contextMenuParentWorldBound = MainMiddleElementScenePanel.worldBound;
        
            // Profile context menu
            float menuX =  mousePos.x - contextMenuParentWorldBound.x;
            float menuY =  mousePos.y - contextMenuParentWorldBound.y;

            contextMenu.style.position = Position.Absolute;
            contextMenu.style.left = menuX;
            contextMenu.style.top = menuY;
            contextMenu.style.display = DisplayStyle.Flex;
        }
    }

    private Rect GetSelectionRect(Vector2 start, Vector2 end)
    {
        // Any two opposite corners give the same rectangle: (0.8,0.2) and (0.3,0.6) give x 0.3, y
        // 0.2, width 0.5 and height 0.4.
        float x = Mathf.Min(start.x, end.x);
        float y = Mathf.Min(start.y, end.y);
        float width = Mathf.Abs(start.x - end.x);
        float height = Mathf.Abs(start.y - end.y);
        return new Rect(x, y, width, height);
    }
    
    /// <summary>
    /// Only the one starting from the top-left corner: the mode the rectangle is drawn with and
    /// the selection on release both read it here.
    /// </summary>
    private bool SelectionFromTopLeft => lastMouse0PositionDuringDrag.x < initialMouse0Position.x
                                         && lastMouse0PositionDuringDrag.y < initialMouse0Position.y;

    private void OnGUI()
    {
        // Unity may call OnGUI several times a frame. The rectangle is drawn only during a left
        // drag that has passed the threshold.
        if (mainMiddleShowSelectionWindow && isMainMiddleMouse0Dragging)
        {
            callDrawScreenSelectionRectangle(initialMouse0Position, lastMouse0PositionDuringDrag, SelectionFromTopLeft);
        }
    }

    public void callDrawScreenSelectionRectangle(Vector2 start, Vector2 end, bool fromTopLeft)
    {
        // Top-left drags use the Inside colours and all other drags the Touching colours, matching
        // the flag passed on release; a 2-pixel border is drawn over the fill.
        Rect selectionRect = GetScreenRect(start, end);
        DrawScreenRect(selectionRect, fromTopLeft ? SelectionRectangleInside_Fill : SelectionRectangleTouching_Fill);
        DrawScreenRectBorder(selectionRect, 2f, fromTopLeft ? SelectionRectangleInside_Border : SelectionRectangleTouching_Border);
    }
    
    private Rect GetScreenRect(Vector2 start, Vector2 end)
    {
        return new Rect(
            Mathf.Min(start.x, end.x),
            Mathf.Min(start.y, end.y),
            Mathf.Abs(start.x - end.x),
            Mathf.Abs(start.y - end.y)
        );
    }
    
    void DrawScreenRect(Rect rect, Color color)
    {
        // GUI.color tints the white texture to the given colour, and it is set back to white so
        // later IMGUI drawing is not tinted.
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = Color.white;
    }
    
    /// <summary>
    /// The four strips lie inside the rectangle and overlap at its corners.
    /// </summary>
    void DrawScreenRectBorder(Rect rect, float thickness, Color color)
    {
        // Top
        DrawScreenRect(new Rect(rect.xMin, rect.yMin, rect.width, thickness), color);
        // Left
        DrawScreenRect(new Rect(rect.xMin, rect.yMin, thickness, rect.height), color);
        // Right
        DrawScreenRect(new Rect(rect.xMax - thickness, rect.yMin, thickness, rect.height), color);
        // Bottom
        DrawScreenRect(new Rect(rect.xMin, rect.yMax - thickness, rect.width, thickness), color);
    }

}
