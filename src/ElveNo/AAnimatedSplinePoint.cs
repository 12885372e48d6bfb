/*
 * Moves one existing spline point from a start shape to a target shape. The constructor keeps the
 * point to be moved and builds separate start and target instances, with the start tangents pulled
 * in close to the start position. Call AnimatePosition once per step, then FinishAnimation to land
 * exactly on the target.
 */
namespace ElveNo
{
    public class AAnimatedSplinePoint
    {
        private ASplinePoint AnimatedPoint;
        private ASplinePoint StartPoint;
        private ASplinePoint TargetPoint;

        public AAnimatedSplinePoint(ASplinePoint animatedPoint, ASplinePoint startPoint, ASplinePoint targetPoint)
        {
            AnimatedPoint = animatedPoint;

            StartPoint  = new ASplinePoint(startPoint);

            //shorten the start tangents so the animation starts from an almost sharp point
            var outDir = (startPoint.GetOutTangent() - startPoint.GetPosition()).normalized;
            var inDir = (startPoint.GetInTangent() - startPoint.GetPosition()).normalized;
            // Each tangent keeps its direction but ends 0.1 units from the position; a tangent
            // lying on the position normalizes to zero and stays there.
            StartPoint.SetInTangent(startPoint.GetPosition() + inDir * 0.1f);
            StartPoint.SetOutTangent(startPoint.GetPosition() + outDir * 0.1f);

            TargetPoint = new ASplinePoint(targetPoint);
        }

        public void AnimatePosition(float animationFrac)
        {
            // Vector3.Lerp clamps the fraction to 0..1, so 0.5 gives the midpoint. inTan holds the
            // lerped out tangent and goes back to the out side; outTan stays on the in side.
            var pos = UnityEngine.Vector3.Lerp(StartPoint.GetPosition(), TargetPoint.GetPosition(), animationFrac);
            var inTan = UnityEngine.Vector3.Lerp(StartPoint.GetOutTangent(), TargetPoint.GetOutTangent(), animationFrac);
            var outTan = UnityEngine.Vector3.Lerp(StartPoint.GetInTangent(), TargetPoint.GetInTangent(), animationFrac);

            AnimatedPoint.SetPosition(pos, false);
            AnimatedPoint.SetOutTangent(inTan);
            AnimatedPoint.SetInTangent(outTan);
            
        }

        public void FinishAnimation()
        {
            var pos = TargetPoint.GetPosition();
            var inTan = TargetPoint.GetOutTangent();
            var outTan = TargetPoint.GetInTangent();
            
            AnimatedPoint.SetPosition(pos, false);
            AnimatedPoint.SetOutTangent(inTan);
            AnimatedPoint.SetInTangent(outTan);
        }
        
    }
}
