/*
 * Maps between world positions on the XZ plane and pixels of a minimap texture, and picks the
 * color each pixel shows. The mapping spreads the rectangle from WorldAnchorMin to WorldAnchorMax
 * over TextureSize. One of the Adjust methods sets that rectangle, and ComputeDeltas must then be
 * rerun before the pixel conversions, because the Adjust methods do not refresh the per-pixel
 * sizes. Color lookups turn a pixel into a world position, find the tile there through
 * AMapController, and return black when there is no tile or it is unrevealed. ACameraFrustum
 * projects the four viewport corners onto the world and packs their x and z into vectors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    //The minimap: maps between world positions and minimap texture pixels
    //and looks up the terrain color for each pixel.

    public class AMinimap {
        public float AlwaysCenterWorldZoomFactor = 1f;
        public bool AlwaysCenterWorldIfAtZoomFactor = true;

        public Vector2Int TextureSize; //minimap texture size
        public Vector3 WorldAnchorMin;
        public Vector3 WorldAnchorMax;
        /// <summary>
        /// World units per pixel along x and z; y is zero, so height never contributes.
        /// </summary>
        protected Vector3 PixelDelta;
        /// <summary>
        /// Reciprocal of PixelDelta, so conversions multiply instead of divide; its y of 0 flattens
        /// height.
        /// </summary>
        protected Vector3 OneOverPixelDelta;

        /// <summary>
        /// With x anchors 0 and 200 and a 100-pixel-wide texture, this gives 2 world units per
        /// pixel and 0.5 pixels per unit; a zero-width rectangle gives infinity here.
        /// </summary>
        public void ComputeDeltas() {
            PixelDelta = ComputePixelDelta(WorldAnchorMin, WorldAnchorMax);
            OneOverPixelDelta = new Vector3();
            OneOverPixelDelta.x = 1f /PixelDelta.x;
            OneOverPixelDelta.y = 0f;
            OneOverPixelDelta.z = 1f /PixelDelta.z;
        }

        /// <summary>
        /// World x is divided by texture width and world z by texture height, since the texture's
        /// vertical axis is world z.
        /// </summary>
        public Vector3 ComputePixelDelta(Vector3 anchorMin, Vector3 anchorMax) {
            Vector3 delta = anchorMax - anchorMin;
            return new Vector3() {
                x = delta.x / TextureSize.x,
                y = 0,
                z = delta.z / TextureSize.y
            };
        }

        //query color for pixel coord
        public Color GetMapColorForPixel(Vector2Int pixelCoord, 
            APlayer forPlayer, bool useMapGenColor = false) {
            Vector3 worldPos = ConvertPixelCoordToWorldPos(pixelCoord);
            return GetMapColorForWorldPos(worldPos, forPlayer, useMapGenColor);
        }
        
        /// <summary>
        /// Also reports the controlling player number and tile hash; both are -1 when the tile is
        /// missing or hidden from viewPlayer.
        /// </summary>
        public Color GetMapColorForPixel(Vector2Int pixelCoord, APlayer viewPlayer, out int controlPlayerNum, out int tileHash) {
            Vector3 worldPos = ConvertPixelCoordToWorldPos(pixelCoord);
            return GetMapColorForWorldPos(worldPos, viewPlayer, out controlPlayerNum, 
                out tileHash);
        }

        public Color GetMapColorForWorldPos(Vector3 worldPos, APlayer viewPlayer, bool useMapGenColor) {
            int _; int __;
            return GetMapColorForWorldPos(worldPos, viewPlayer, out _, out __, useMapGenColor);
        }

        /// <summary>
        /// Black stands for both no tile and not revealed to viewPlayer; a null viewPlayer skips
        /// the fog check, so every tile's terrain color shows.
        /// </summary>
        public Color GetMapColorForWorldPos(Vector3 worldPos, APlayer viewPlayer, out int controlPlayerNum, 
            out int tileHashIfRevealed, bool useMapGenColor = false) {
            //get tile info (if owned), return color
            float x; float y;
            ATileCoord tileCoord = AMapController.Instance.GetTileCoordFromWorldPos(worldPos, out x, out y);
            ALocation loc = AMapController.Instance.GetLocation(tileCoord);
            controlPlayerNum = -1;
            tileHashIfRevealed = -1;
            if (loc == null) {
                return Color.black;
            }
            if (viewPlayer != null && !loc.GetIsRevealed(viewPlayer.PlayerNum)) {
                return Color.black;
            }
            Color c = loc.GetTerrainType().GetMinimapColor(useMapGenColor);
            controlPlayerNum = loc.PlayerNum;
            tileHashIfRevealed = loc.TileCoord.GetHashCode();
            return c;
        }

        /// <summary>
        /// Flooring maps every point inside a pixel's square to that pixel; e.g. 5 units past the
        /// anchor at 2 units per pixel gives 2.5, hence pixel 2. Points before the anchor give
        /// negative pixels, with no clamping.
        /// </summary>
        public Vector2Int ConvertWorldPosToPixelCoord(Vector3 worldPos) {
            Vector3 offset = (worldPos - WorldAnchorMin);
            offset.Scale(OneOverPixelDelta);
            return new Vector2Int() {
                x = Mathf.FloorToInt(offset.x),
                y = Mathf.FloorToInt(offset.z)
            };
        }

        /// <summary>
        /// Returns (-1,-1) when no location exists at the coordinate; with applyWrap the location's
        /// position goes through the map's wrapping first.
        /// </summary>
        public Vector2Int ConvertTileCoordToPixelCoord(ATileCoord tc, bool applyWrap) {
            ALocation loc = AMapController.Instance.GetLocation(tc);
            if (loc == null) {
                return new Vector2Int(-1, -1);
            }
            Vector3 whereInWorld;
            if (applyWrap) {
                whereInWorld = AMapController.Instance.GetWrappedWorldPos(loc.transform.position);
            } else {
                whereInWorld = loc.transform.position;
            }            
            return this.ConvertWorldPosToPixelCoord(whereInWorld);
        }

        /// <summary>
        /// Gives the pixel's lower corner, not its centre, at the height of WorldAnchorMin.
        /// </summary>
        public Vector3 ConvertPixelCoordToWorldPos(Vector2Int pixelCoord) {
            Vector3 offset;
            offset = new Vector3();
            offset.x = pixelCoord.x * PixelDelta.x;
            offset.y = 0;
            offset.z = pixelCoord.y * PixelDelta.z;
            return WorldAnchorMin + offset;
        }

        /// <summary>
        /// Fits the anchors' rectangle into the texture while keeping its aspect, splits the unused
        /// margin evenly on both sides, and maps the pixel through the fitted area. E.g. a 100x100
        /// texture with anchors 200 wide and 100 deep: aspect 2, used area 100 by 50, margins 0 and
        /// 25, so pixel (50,50) becomes (50,25), then (100,50) world units from anchorMin, which is
        /// the rectangle's centre.
        /// </summary>
        public Vector3 ConvertPixelCoordToWorldPos(Vector2 pixelCoord, Vector3 anchorMin, Vector3 anchorMax) {
            //Get the delta, which will tell us the aspect ratio for these anchors
            Vector3 minMapDelta = anchorMax - anchorMin;

            float aspect = (minMapDelta.x / minMapDelta.z);
            
            //Calculate the removed size
            Vector3 usedMapSize = Vector3.zero;
            // Width is the full texture width unless the texture is too short for the aspect, in
            // which case height limits it.
            usedMapSize.x = Mathf.Min(TextureSize.x, TextureSize.y * aspect);
            usedMapSize.z = usedMapSize.x / aspect;
            Vector3 removedSize = (new Vector3(TextureSize.x, 0, TextureSize.y) - usedMapSize) * 0.5f;
            
            //Remove the pixel offset based on the removed size
            Vector3 normalizedPixelCoord = new Vector3(pixelCoord.x, 0f, pixelCoord.y) - removedSize;

            //Convert to world position
            normalizedPixelCoord = Vector3.Scale(normalizedPixelCoord, minMapDelta);
            normalizedPixelCoord.x /= usedMapSize.x;
            normalizedPixelCoord.z /= usedMapSize.z;
            normalizedPixelCoord += anchorMin;
            return normalizedPixelCoord;
        }

        
        /// <summary>
        /// Width is the absolute x span of the extents times zoomFactor, and depth is that width
        /// times aspectRatio. From maxCenterOnCameraZoomFactor upward the rectangle centres on the
        /// extents' midpoint; below it, on the point under the viewport centre. Only x and z change
        /// and nothing is clamped; e.g. extents 0..100, zoom 0.5 and aspect 0.75 give a 50 by 37.5
        /// rectangle.
        /// </summary>
        public void AdjustAnchorsToAspectRatioAndZoomWidthDominant(float aspectRatio, float zoomFactor, Vector3 minVisibleExtent, Vector3 maxVisibleExtent, float maxCenterOnCameraZoomFactor) {
            Vector3 cameraPos;
            if (zoomFactor >= maxCenterOnCameraZoomFactor) {
                //just center on world, ignoring the camera?
                cameraPos = (minVisibleExtent + maxVisibleExtent)/2f;
            } else {
                //align to the camera screen exactly
                cameraPos = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0.5f, 0.5f, 0), useFixedZ: false);
            }

            float widthZoomed = maxVisibleExtent.x - minVisibleExtent.x;
            if (widthZoomed < 0) {
                widthZoomed = minVisibleExtent.x - maxVisibleExtent.x;
            }

            widthZoomed *= zoomFactor;
            float heightZoomed = widthZoomed * aspectRatio;
            
            WorldAnchorMin.z = cameraPos.z - heightZoomed * 0.5f;
            WorldAnchorMax.z = cameraPos.z + heightZoomed * 0.5f;

            WorldAnchorMin.x = cameraPos.x - widthZoomed * 0.5f;
            WorldAnchorMax.x = cameraPos.x + widthZoomed * 0.5f;
        }

        /// <summary>
        /// Mirrors the width-dominant version: depth comes from the z span times zoomFactor, and
        /// width is depth divided by aspectHOverW.
        /// </summary>
        public void AdjustAnchorsToAspectRatioAndZoomHeightDominant(float aspectHOverW, float zoomFactor, Vector3 minVisibleExtent, Vector3 maxVisibleExtent, float maxCenterOnCameraZoomFactor) {
            //interpret aspectRatio as h/w
            float aspectWoverH = 1f/aspectHOverW;
            Vector3 cameraPos;
            if (zoomFactor >= maxCenterOnCameraZoomFactor) {
                //just center on world, ignoring the camera?
                cameraPos = (minVisibleExtent + maxVisibleExtent) / 2f;
            } else {
                //align to the camera screen exactly
                cameraPos = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0.5f, 0.5f, 0), useFixedZ: false);
            }
            float heightZoomed = maxVisibleExtent.z - minVisibleExtent.z;
            if (heightZoomed < 0) {
                heightZoomed = minVisibleExtent.z - maxVisibleExtent.z;
            }
            heightZoomed *= zoomFactor;
            float widthZoomed = heightZoomed * aspectWoverH;
            
            WorldAnchorMin.z = cameraPos.z - heightZoomed*0.5f;
            WorldAnchorMax.z = cameraPos.z + heightZoomed*0.5f;

            WorldAnchorMin.x = cameraPos.x - widthZoomed*0.5f;
            WorldAnchorMax.x = cameraPos.x + widthZoomed*0.5f;
        }

        /// <summary>
        /// Scales the extents' size by zoomFactor around the point under the viewport centre, then
        /// moves the rectangle back inside the extents on each axis; both anchors are rewritten,
        /// with y set to 0.
        /// </summary>
        public void AdjustWorldAnchors(float zoomFactor, Vector3 minVisibleExtent, Vector3 maxVisibleExtent, float aspectRatioWoverH) {
            Vector3 cameraPos = AInputHandler.Instance.GetWorldPosFromViewport(
                new Vector3(0.5f, 0.5f, 0), useFixedZ: true, referencePositionIfForestHidden: null);
            
            Vector3 visibleExtentSize = maxVisibleExtent - minVisibleExtent;
            Vector2 oldsize;
            oldsize.x = Math.Abs(visibleExtentSize.x);
            oldsize.y = Math.Abs(visibleExtentSize.z);
            Vector2 newsize = oldsize * zoomFactor;

            // At zoom 1 the extents' own proportions stay; otherwise the longer side is kept and
            // the other is recomputed. E.g. 200 by 100 at zoom 0.5 becomes 100 by 50, and aspect
            // 16/9 then makes depth 56.25.
            if (!Mathf.Approximately(zoomFactor, 1)) {
                //we've zoomed, force to use aspect ratio of native camera w and h
                if (newsize.x >= newsize.y) {
                    newsize.y = newsize.x / aspectRatioWoverH;
                } else if (newsize.y > newsize.x) {
                    newsize.x = newsize.y * aspectRatioWoverH;
                }
            }

            Vector2 rad = newsize * 0.5f;

            Vector2 currentAnchorMin;
            currentAnchorMin.x = cameraPos.x - rad.x;
            currentAnchorMin.y = cameraPos.z - rad.y; //use xz for flat map
            Vector2 currentAnchorMax = currentAnchorMin + newsize;

            //now adjust the center if it will put us offscreen
            if (oldsize.x < newsize.x) {
                //center on the visible extents
                float halfExtendForX = (newsize.x - oldsize.x) * 0.5f;
                // A zoomed width larger than the extents cannot fit, so it is centred on them with
                // half the overflow on each side; the branches below only push a fitting rectangle
                // back inside.
                currentAnchorMin.x = minVisibleExtent.x - halfExtendForX;
            }
            else if (currentAnchorMin.x < minVisibleExtent.x) {
                //clamp to left side
                currentAnchorMin.x = minVisibleExtent.x;
            } else if (currentAnchorMax.x > maxVisibleExtent.x) {
                //clamp to right side
                currentAnchorMin.x += (maxVisibleExtent.x - currentAnchorMax.x);
            }


            // Same handling along z, with the 2D y component holding world z.
            if (oldsize.y < newsize.y) {
                //center on the visible extents
                float halfExtendForY = (newsize.y - oldsize.y) * 0.5f;
                currentAnchorMin.y = minVisibleExtent.z - halfExtendForY;
            } else if (currentAnchorMin.y < minVisibleExtent.z) {
                //clamp to bottom side
                currentAnchorMin.y = minVisibleExtent.z;
            } else if (currentAnchorMax.y > maxVisibleExtent.z) {
                //clamp to top side
                currentAnchorMin.y += (maxVisibleExtent.z - currentAnchorMax.y);
            }

            //convert back to World-XYZ
            WorldAnchorMin = new Vector3(currentAnchorMin.x, 0, currentAnchorMin.y);
            // currentAnchorMax predates the shifts, so max is rebuilt from the shifted min to keep
            // the size.
            WorldAnchorMax = WorldAnchorMin + new Vector3(newsize.x, 0, newsize.y);
        }

    }


    //A packed data representation of an APlayer's camera frustum in world space
    //when projected onto the XZ plane.
    public class ACameraFrustum {
        //Constructed by packing 4 x & z values 
        //Pack into 3 elements if necessary.
        //Bottom-left to Top-left to Top-right to bottom-right
        public Vector3[] Corners = new Vector3[4];
        public ATileCoord SelectedTileCoord;

        /// <summary>
        /// Samples the camera immediately, so AInputHandler.Instance must exist when one is
        /// constructed.
        /// </summary>
        public ACameraFrustum() {
            this.UpdateCorners();
        }
        
        /// <summary>
        /// The stored corners are a snapshot and must be refreshed after the camera moves.
        /// </summary>
        public void UpdateCorners() {
            Corners[0] = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0, 0, 0), false);
            Corners[1] = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0, 1, 0), false);
            Corners[2] = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(1, 1, 0), false);
            Corners[3] = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(1, 0, 0), false);
        }

        /// <summary>
        /// The first two vectors hold the four corners' x and z in order; the third is zeros,
        /// padding the list to three.
        /// </summary>
        public List<Vector4> GetPackedData() {
            return new List<Vector4>(3) {
                new Vector4(Corners[0].x, Corners[0].z, Corners[1].x, Corners[1].z),
                new Vector4(Corners[2].x, Corners[2].z, Corners[3].x, Corners[3].z),
                new Vector4(0, 0, 0, 0)
            };
        }

    }
}
