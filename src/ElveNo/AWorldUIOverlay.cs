/*
 * Places a UI element over a point in the world and shows it only when its anchor location is
 * onscreen and visible or revealed to the chosen player. UpdateUIPosition projects the anchor
 * position plus an offset to viewport coordinates and scales them by the parent rect's size. That
 * size is cached per parent in a static table shared by all overlays, until
 * MarkWorldOverlaysForRebuild flags every entry for re-measuring. SetWorldAnchor registers the
 * overlay with its location, and OnDestroy removes it.
 */
using ElveNo;
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo
{
public class AWorldUIOverlay : MonoBehaviour
{
    public bool IsEnabled = true;
    public OverlayActivationType ActivationType = OverlayActivationType.Revealed;
    public Vector3 WorldPos;
    public Vector3 WorldPosOffset;

    /// <summary>
    /// Starts at negative infinity so the first IsCameraPositionChanged call reports a change.
    /// Unity's Vector3 equality is approximate, so tiny camera moves count as unchanged.
    /// </summary>
    protected Vector3 LastCamPos = Vector3.negativeInfinity;

    private ALocation WorldAnchor;

    private static Dictionary<RectTransform, AOverlayRect> WorldOverlayRects = new Dictionary<RectTransform, AOverlayRect>();

    public virtual void UpdateOverlay(int visPlayerNum)
    { }

    public virtual void SetVisible(bool isForCreation = false, int forPlayerNum = -1)
    {
        bool isActive = IsActive(forPlayerNum);
        gameObject.SetActive(isActive && IsEnabled);
    }

    public void OnDestroy()
    {
        if (WorldAnchor != null)
        {
            WorldAnchor.RemoveUIOverlay(this);
        }
    }

    public virtual bool IsActive(int forPlayerNum = -1)
    {
        if (WorldAnchor == null)
        {
            // All world overlays should have an anchor
            return false;
        }
        if (!WorldAnchor.IsOnscreen)
        {
            return false;
        }
        
        // -1 means the player the game is currently visualizing.
        if (forPlayerNum == -1)
        {
            forPlayerNum = AGame.Instance.GetVisualizedPlayerNum();
        }
        
        switch (ActivationType)
        {
            case OverlayActivationType.Visible:
            {
                return WorldAnchor.GetIsVisible(forPlayerNum);
            }

            case OverlayActivationType.Revealed:
            {
                return WorldAnchor.GetIsRevealed(forPlayerNum);
            }
        }

        // Activation types other than Visible and Revealed need only an onscreen anchor.
        return true;
    }

    public bool IsCameraPositionChanged(Camera useCam)
    {
        Vector3 camPos = useCam.transform.position;
        if (LastCamPos == camPos)
        {
            return false;
        }

        LastCamPos = camPos;
        return true;
    }

    public ALocation GetLocation()
    {
        return WorldAnchor;
    }

    public void SetIsEnabled(bool isEnabled)
    {
        IsEnabled = isEnabled;
        SetVisible(false, -1);
    }

    public void SetWorldPosition(Vector3 worldPos)
    {
        WorldPos = worldPos;
    }

    public void SetWorldAnchor(ALocation worldAnchorLoc)
    {
        WorldAnchor = worldAnchorLoc;
        WorldAnchor.AddUIOverlay(this);
    }

    protected Vector3 GetWorldPos()
    {
        Vector3 worldPos = Vector3.zero;
        if (WorldAnchor != null)
        {
            worldPos = WorldAnchor.transform.position;
            // With an anchor, its current position is also written back to WorldPos, replacing any
            // value set by SetWorldPosition.
            WorldPos = worldPos;
        }
        else
        {
             worldPos = WorldPos;
        }

        worldPos += WorldPosOffset;

        return worldPos;
    }

    protected Vector2 GetOverlayRectDimensions(RectTransform parentRectTransform)
    {
        AOverlayRect rectInfo;
        if (!WorldOverlayRects.TryGetValue(parentRectTransform, out rectInfo))
        {
            rectInfo = new AOverlayRect();
            WorldOverlayRects.Add(parentRectTransform, rectInfo);
        }

        if (rectInfo.DoesRectNeedUpdate)
        {
            rectInfo.UpdateDimensions(parentRectTransform);
        }

        return rectInfo.RectDimensions;
    }

    protected void UpdateUIPosition(Camera useCam, bool isForCombat)
    {
        RectTransform parentRectTransform = transform.parent.GetComponent<RectTransform>();
        if (parentRectTransform == null)
        {
            ALogger.LogSpamStatus( "UPDATE END A AWorldOverlay" );
            return;
        }

        Vector2 overlayRectDims = GetOverlayRectDimensions(parentRectTransform);

        Vector2 uiHalfSize = overlayRectDims * 0.5f;
        Vector3 worldPos = GetWorldPos();
        // Viewport coordinates run from 0 to 1 across the camera view. With a 1920x1080 parent
        // rect, viewport (0.5, 0.5) gives localPosition (0, 0) after subtracting half the size,
        // and viewport (0, 0) gives (-960, -540).
        Vector2 halfScrRectPos = (Vector2)useCam.WorldToViewportPoint(worldPos) * overlayRectDims;

        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform)
        {
            rectTransform.localPosition = halfScrRectPos - uiHalfSize;
        }
    }

    public static void MarkWorldOverlaysForRebuild()
    {
        foreach (AOverlayRect rectInfo in WorldOverlayRects.Values)
        {
            rectInfo.DoesRectNeedUpdate = true;
        }
    }
}

}
