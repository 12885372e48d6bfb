/*
 * Holds one border vertex as a spline point tagged with a border type, and sets its tangents from
 * the positions of its two neighbours. Callers first run SetSplinePoint, which picks a tangent
 * rule by type. The extended and transition rules may also store a pending offset instead of
 * moving the point. GetSplinePoint applies and clears that offset, so it should be read after
 * SetSplinePoint. BPT_SPLINE has no branch, so SetSplinePoint leaves such points unchanged.
 */
using System;
using UnityEngine;

namespace ElveNo
{
    [Serializable]
    public class ABorderPosition
    {
        public ABorderPositionType	BorderPositionType = ABorderPositionType.BPT_CORNER;
        public ASplinePoint			SplinePoint = null;
        /// <summary>
        /// The pending shift is applied only by GetSplinePoint. It is zero after every constructor,
        /// the copy constructor included, because none of them assign it.
        /// </summary>
        private Vector3				SplineOffset = Vector3.zero;

        public	ABorderPosition(ABorderPosition copyFrom)
        {
            BorderPositionType	= copyFrom.BorderPositionType;
            SplinePoint			= new ASplinePoint(copyFrom.SplinePoint);
        }

        public ABorderPosition(Vector3 position, ABorderPositionType borderPosType)
        {
            BorderPositionType	= borderPosType;
            SplinePoint			= new ASplinePoint(position);
        }

        public ABorderPosition(ASplinePoint splinePoint)
        {
            BorderPositionType	= ABorderPositionType.BPT_SPLINE;
            SplinePoint			= new ASplinePoint(splinePoint);
        }

        public ASplinePoint GetSplinePoint()
        {
            // Adds and then clears the pending offset, so a second call without a new
            // SetSplinePoint does not move the point again. It returns the stored instance, not a
            // new one, so changes made by the caller affect this object.
            Vector3 pos = SplinePoint.GetPosition() + SplineOffset;
            SplinePoint.SetPosition(pos, true);
            SplineOffset = Vector3.zero;
            return SplinePoint;
        }

        public void SetSplinePoint(ABorderPosition prevBorderPos, ABorderPosition nextBorderPos, float tangentLength, float tangentRotationDegrees = 0.0f)
        {
            var prevPos = prevBorderPos.SplinePoint.GetPosition();
            var nextPos = nextBorderPos.SplinePoint.GetPosition();
            SetSplinePoint(prevPos,nextPos,tangentLength,tangentRotationDegrees);
        }
        
        public void SetSplinePoint(Vector3 prevPos, Vector3 nextPos, float tangentLength, float tangentRotationDegrees = 0.0f)
        {
            // Types not matched by any branch fall through without touching the tangents or the
            // offset.
            if(BorderPositionType == ABorderPositionType.BPT_CORNER)
            {
                SetCornerPoint(prevPos,nextPos, tangentLength, tangentRotationDegrees);
            }
            else if (BorderPositionType == ABorderPositionType.BPT_EXTENDED)
            {
                SetExtendedPoint(prevPos, nextPos, tangentLength);
            }
            else if (BorderPositionType == ABorderPositionType.BPT_SPLINETRANSITION)
            {
                SetSplineTransitionPoint(prevPos, nextPos, tangentLength);
            }
            else if (BorderPositionType == ABorderPositionType.BPT_EXTENDEDSPLINE)
            {
                SetExtendedSplinePoint(prevPos, nextPos);
            }
        }

        private ASplinePoint SetCornerPoint(Vector3 previousPosition, Vector3 nextPosition, float tangentLength, float tangentRotationDegrees)
        { 
            Vector3 curPos = SplinePoint.GetPosition();
            
            Vector3 dirToNext = nextPosition - curPos;
            Vector3 dirToPrev = previousPosition - curPos;

            // Before rotation both tangents lie on the prev-to-next chord, pointing opposite ways.
            // If the neighbours coincide, Normalize gives zero and both tangents collapse onto the
            // point.
            Vector3 tangentNext = nextPosition - previousPosition;
            Vector3 tangentPrev = previousPosition - nextPosition;
                  
            tangentNext.Normalize();
            tangentPrev.Normalize();

            float angleRad = ((float)Math.PI/180.0f) * (tangentRotationDegrees);

            // With maxMagnitudeDelta 0 the vectors stay unit length. Each turns toward its own
            // neighbour by at most the given angle and stops at that direction. For example, 0
            // degrees keeps the chord direction, while 90 degrees (about 1.571 rad) usually
            // reaches the neighbour direction.
            tangentNext = Vector3.RotateTowards(tangentNext, dirToNext.normalized, angleRad, 0.0f);
            tangentPrev = Vector3.RotateTowards(tangentPrev, dirToPrev.normalized, angleRad, 0.0f);
            
            tangentNext *= tangentLength;
            tangentPrev *= tangentLength;

            SplinePoint.SetOutTangent(curPos + tangentNext);
            SplinePoint.SetInTangent(curPos + tangentPrev);

            return SplinePoint;
        }

        private ASplinePoint SetExtendedPoint(Vector3 previousPosition, Vector3 nextPosition, float tangentLength)
        {
            Vector3 curPos = SplinePoint.GetPosition();

            Vector3 tangent = nextPosition - previousPosition;
            tangent.Normalize();
           
            Vector3 normal = AMath.GetRotatedNegative90XZ(tangent);
            
            //---calculate offset to desired position

            //project the desired position onto a normal around the control point (flat y due to xz normal)
            var prevToCurrentDesired = previousPosition - curPos;
            var nextToCurrentDesired = nextPosition - curPos;

            // A positive or negative dot product tells which side of the tangent line through this
            // point each neighbour lies on. An offset is stored only when both are on the same
            // side; a zero or mixed sign leaves it unchanged.
            var signedDistToPreviousIdeal =  Vector3.Dot(normal,  prevToCurrentDesired);
            var signedDistToNextIdeal =  Vector3.Dot(normal,  nextToCurrentDesired);

            

            bool shouldOffset = false;
            if (signedDistToPreviousIdeal > 0 && signedDistToNextIdeal > 0)
            {
                shouldOffset = true;
            }
            
            if (signedDistToPreviousIdeal < 0 && signedDistToNextIdeal < 0)
            {
                shouldOffset = true;
            }

            if (shouldOffset)
            {
                // The offset is a quarter of the previous neighbour's distance along the normal. A
                // distance of 2 gives normal*0.5. The tangents below still use the unshifted
                // position.
                SplineOffset = normal * signedDistToPreviousIdeal * 0.25f;
            }

            //---

            Vector3 tangentNext = tangent * tangentLength;
            Vector3 tangentPrev =  -tangentNext;
            
            SplinePoint.SetOutTangent(curPos + tangentNext);
            SplinePoint.SetInTangent(curPos + tangentPrev);
            
            return SplinePoint;
        }

        private ASplinePoint SetSplineTransitionPoint(Vector3 previousPosition, Vector3 nextPosition, float tangentLength)
        {
            Vector3 curPos = SplinePoint.GetPosition();

            Vector3 tangent = nextPosition - previousPosition;

            tangent.Normalize();
            Vector3 normal = AMath.GetRotated90XZ(tangent);

            //project the desired position onto the normal axis
            var     prevToCurrentDesired = previousPosition - curPos;
            var     nextToCurrentDesired = nextPosition - curPos;
            // Flipping the normal's sign would leave the offset unchanged: normal*Dot(normal,v)
            // gives the same vector for the normal and its negation.
            float   signedDistToPreviousIdeal = Vector3.Dot(normal, prevToCurrentDesired);
            float   signedDistToNextIdeal     = Vector3.Dot(normal, nextToCurrentDesired);

            bool shouldOffset = false;
            if (signedDistToPreviousIdeal > 0 && signedDistToNextIdeal > 0)
            {
                shouldOffset = true;
            }

            if (signedDistToPreviousIdeal < 0 && signedDistToNextIdeal < 0)
            {
                shouldOffset = true;
            }

            if (shouldOffset)
            {
                SplineOffset = normal * signedDistToPreviousIdeal * 0.25f;
            }

            //---
            
            tangentLength *= 0.5f;

            // The length is halved here, so a tangentLength of 2 puts each tangent 1 unit from the
            // point.
            Vector3 tangentNext = tangent * tangentLength;
            Vector3 tangentPrev = -tangentNext;

            SplinePoint.SetOutTangent(curPos + tangentNext);
            SplinePoint.SetInTangent(curPos + tangentPrev);

            return SplinePoint;
        }

        private ASplinePoint SetExtendedSplinePoint(Vector3 previousPosition, Vector3 nextPosition)
        {
            Vector3 curPos = SplinePoint.GetPosition();

            // The tangentLength parameter is not used here. The current in-tangent distance is
            // kept instead: if the in tangent is 3 units away, both tangents end 3 units from the
            // point along the chord.
            float tangentLength = (SplinePoint.GetInTangent() - curPos).magnitude;
            Vector3 tangent = nextPosition - previousPosition;
            
            tangent.Normalize();

            tangent *= tangentLength;

            Vector3 tangentNext = tangent;
            Vector3 tangentPrev = -tangent;

            SplinePoint.SetOutTangent(curPos + tangentNext);
            SplinePoint.SetInTangent(curPos + tangentPrev);


            return SplinePoint;
        }
    }
}
