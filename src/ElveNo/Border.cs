/*
 * Holds the geometry and per-hex bookkeeping used to build borders around a set of tile
 * coordinates. AEdgeVector3 is a segment between two points, with helpers that find which
 * endpoints of two segments meet or lie close together. ABorderEdgeCreationData keeps six
 * ABorderEdge flag pairs, one per hex direction index, marking which edges lie on the border and
 * which have already been walked. SetBorderEdgeData or the list constructor fills the border flags
 * and recounts the breaks, while traversal marks are set afterwards one edge at a time.
 * AMoveRangeRequest bundles a set of coordinates with a border style and path contents.
 */
using ElveNo;
using Ceras;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElveNo {
	[Serializable]
	public struct AEdgeVector3
	{
		public Vector3 v1;
		public Vector3 v2;

		public AEdgeVector3(Vector3 start, Vector3 end)
		{
			v1 = start;
			v2 = end;
		}

		public Vector3 GetDirection()
		{
			return (v2 - v1).normalized;
		}

		public float GetLength()
		{
			return GetDisplacement().magnitude;
		}

		public Vector3 GetDisplacement()
		{
			return v2 - v1;
		}

		// Returns the other vector of this vector.  Returns the first vector if neither is equal to v (or if they superimpose)
		public Vector3 GetPairedVector3(Vector3 v)
		{
			// Uses Unity's Vector3 ==, which treats points within a tiny floating-point distance
			// as equal.
			if (v1 == v)
			{
				return v2;
			}

			return v1;
		}

		public void GetClosestPoints(AEdgeVector3 ev, out Vector3 rv1, out Vector3 rv2)
		{
			// Tries all four endpoint pairings, each of ev's ends against each of this segment's
			// ends, and keeps the pairing with the smallest squared distance. rv1 is always ev's
			// point and rv2 this segment's point. On a tie the earlier pairing wins because the
			// test is strictly less-than.
			Vector3[] ourPoints = new Vector3[4];
			Vector3[] thierPoints = new Vector3[4];

			//compare this to ev
			ourPoints[0] = ev.v1;
			thierPoints[0] = v1;

			ourPoints[1] = ev.v1;
			thierPoints[1] = v2;

			ourPoints[2] = ev.v2;
			thierPoints[2] = v1;

			ourPoints[3] = ev.v2;
			thierPoints[3] = v2;

			int curPair;
			float closestDist = float.MaxValue;
			int iClosest = -1;
			for (curPair = 0; curPair < 4; curPair++)
			{
				Vector3 vToDiff = ourPoints[curPair] - thierPoints[curPair];
				float sqrFDiff = vToDiff.sqrMagnitude;

				if (sqrFDiff < closestDist)
				{
					closestDist = sqrFDiff;
					iClosest = curPair;
				}
			}

			rv1 = ourPoints[iClosest];
			rv2 = thierPoints[iClosest];
		}

		/// <summary>
		/// Uses the same four pairings as GetClosestPoints, but measures distance in the horizontal
		/// plane only, with y zeroed, against nearDist2, which is a squared distance. It stops at
		/// the first pairing within range. On true, d2 is that pairing's squared distance; on
		/// false, it is the last pairing's, ev.v2 against v2.
		/// </summary>
		public bool IsNearTo(AEdgeVector3 ev, float nearDist2, out float d2)
		{
			d2 = -1;
			Vector3[] ourPoints = new Vector3[4];
			Vector3[] thierPoints = new Vector3[4];

			//compare this to ev
			ourPoints[0] = ev.v1;
			thierPoints[0] = v1;

			ourPoints[1] = ev.v1;
			thierPoints[1] = v2;

			ourPoints[2] = ev.v2;
			thierPoints[2] = v1;

			ourPoints[3] = ev.v2;
			thierPoints[3] = v2;

			for(int i = 0; i < 4; i++)
			{
				Vector3 d = ourPoints[i] - thierPoints[i];
				d.y = 0.0f;
				d2 = d.sqrMagnitude;

				if(d2 <= nearDist2)
				{
					return true;
				}
			}

			return false;
		}
	}

    public class ABorderEdge
    {
        public bool IsBorderEdge = false;
        public bool IsEdgeTraversed = false;

        public ABorderEdge() { }
    }

    public class ABorderEdgeCreationData
    {
        /// <summary>
        /// Indexed by hex direction 0 to 5, the same indices that
        /// AMapController.GetTileCoordInDirection takes.
        /// </summary>
        public ABorderEdge[] BorderEdgeData = new ABorderEdge[6];

        /// <summary>
        /// The number of separate runs of consecutive untraversed border edges around the hex. It
        /// is zero when all six edges qualify, because the ring then has no break.
        /// </summary>
        public int NumEdgeBreaks = 0;

        public ABorderEdgeCreationData()
        {
            for (int i = 0; i < 6; i++)
            {
                ABorderEdge e = new ABorderEdge();
                BorderEdgeData[i] = e;
            }
        }

        /// <summary>
        /// The list gives one border flag per direction index, in order.
        /// </summary>
        public ABorderEdgeCreationData(List<bool> isBorderEdge)
        {
            for (int i = 0; i < isBorderEdge.Count; i++)
            {
                ABorderEdge e = new ABorderEdge();
                e.IsBorderEdge = isBorderEdge[i];
                BorderEdgeData[i] = e;
            }

            SetEdgeBreaks();
        }

        public bool SetBorderEdgeData(ATileCoord borderTile, List<ATileCoord> containedCoords, bool isForRemovedCoords = false)
        {
            for (int edgeIndex = 0; edgeIndex < 6; edgeIndex++)
            {
                ABorderEdge e = BorderEdgeData[edgeIndex];

                ATileCoord edgeCoord = AMapController.GetTileCoordInDirection(borderTile, edgeIndex);
                // List.Contains scans the whole list, so each call makes six scans of
                // containedCoords.
                bool isEdgeInCoords = containedCoords.Contains(edgeCoord);

                // Normally an edge is on the border when its neighbour lies outside the coordinate
                // set. For removed coordinates the test is inverted, so the edges facing into the
                // given set are marked instead.
                if (isForRemovedCoords == true)
                {
                    e.IsBorderEdge = isEdgeInCoords;
                }
                else
                {
                    e.IsBorderEdge = !isEdgeInCoords;
                }
            }

            SetEdgeBreaks();

            return true;
        }

        public void SetEdgeBreaks()
        {
            NumEdgeBreaks = 0;

            // Edge 5 is treated as the predecessor of edge 0, so a run wrapping from 5 round to 0
            // counts once.
            int checkIndex = 5;           

            bool isLastEdgeNotTraversedAndOnBorder = IsEdgeOnBorder(checkIndex) && !HasEdgeBeenTraversed(checkIndex);

            for (int index = 0; index < 6; index++)
            {
                bool isThisEdgeNotTraversedAndOnBorder = IsEdgeOnBorder(index) && !HasEdgeBeenTraversed(index);

                // A break is counted where a qualifying run ends. For example, border flags on
                // edges 0, 1 and 3 with none traversed give breaks after edge 1 and after edge 3,
                // so NumEdgeBreaks is 2.
                if (isLastEdgeNotTraversedAndOnBorder == true && isThisEdgeNotTraversedAndOnBorder == false)
                {
                    NumEdgeBreaks++;
                }

                isLastEdgeNotTraversedAndOnBorder = isThisEdgeNotTraversedAndOnBorder;
            }

        }

        public bool IsEdgeOnBorder(int edgeIndex)
        {
            return BorderEdgeData[edgeIndex].IsBorderEdge;
        }

        public void SetIsEdgeTraversed(int edgeIndex, bool isEdgeTraversed)
        {
            BorderEdgeData[edgeIndex].IsEdgeTraversed = isEdgeTraversed;
        }

        public bool HasEdgeBeenTraversed(int edgeIndex)
        {
            return BorderEdgeData[edgeIndex].IsEdgeTraversed;
        }

        public bool IsEdgeNotTraversedAndOnBorder(int edgeIndex)
        {
            return IsEdgeOnBorder(edgeIndex) && !HasEdgeBeenTraversed(edgeIndex);
        }

        public void MarkEdgeTraversed(int edgeIndex)
        {
            BorderEdgeData[edgeIndex].IsEdgeTraversed = true;
        }

        /// <summary>
        /// Passing false finds the first untraversed edge that is not on the border instead.
        /// Returns -1 when no edge matches.
        /// </summary>
        public int GetFirstNonTraversedEdgeOnBorder(bool checkIsEdgeOnBorder = true)
        {
            for (int i = 0; i < 6; i++)
            {
                if (IsEdgeOnBorder(i) == checkIsEdgeOnBorder 
                    && !HasEdgeBeenTraversed(i))
                {
                    return i;
                }
            }

            return -1;
        }

        public int GetBorderEdgeCount()
        {
            int count = 0;
            foreach (ABorderEdge e in BorderEdgeData)
            {
                if (e.IsBorderEdge == true)
                {
                    count++;
                }
            }

            return count;
        }
    }

    [Serializable]
    public class AMoveRangeRequest
    {
        public bool ForceRebuild = false;
        public AMoveRangeBorderStyle BorderStyle;
        /// <summary>
        /// The tile coordinates the request covers. The list starts empty rather than null.
        /// </summary>
        public List<ATileCoord> Coords = new List<ATileCoord>();
        public float Timestamp;
        public APathContents PathContents;
    }
}
