using System;
using ElveNo;
using UnityEngine;

public enum BillboardType
{
    BT_NONE = 0,
    BT_XYZ = 1,
    BT_XZ = 2,
}

namespace ElveNo
{
/// <summary>
/// Turns an object toward the game camera according to Type. RotateObject must be called from
/// outside.
/// </summary>
public class FaceCamera : MonoBehaviour
{
    public bool InvertFacing = true;
    public BillboardType Type = BillboardType.BT_XZ;

    public void RotateObject()
    {
        Vector3 dirToCam = GetDirectionToCamera();

        switch (Type)
        {
            case BillboardType.BT_NONE:
                StaticBillboard();
                break;

            case BillboardType.BT_XYZ:
                BillboardXYZ(dirToCam);
                break;

            case BillboardType.BT_XZ:
                BillboardXZ(dirToCam);
                break;

            default:
                ALogger.LogWarningFormat("Unsupported Billboard type on FaceCamera {0}", Type);
                break;
        }
    }

    // Get the direction from this object to the camera object
    public Vector3 GetDirectionToCamera()
    {
        Camera camera = AInputHandler.Instance.GameCamera;
        if (camera == null)
        {
            // Vector3.back is the fallback when there is no camera, and again below when the
            // object sits at the camera's position and normalizing yields zero.
            return Vector3.back;
        }

        Vector3 directionToCamera = (camera.transform.position - transform.position);
        directionToCamera.Normalize();

        if (InvertFacing)
        {
            directionToCamera *= -1;
        }

        if (directionToCamera.sqrMagnitude < 0.001f)
        {
            return Vector3.back;
        }
        
        return directionToCamera;
    }

    // Face the camera fully - the front of the object orients towards the camera exactly.
    public void BillboardXYZ(Vector3 dirToCamera)
    {
        transform.forward = dirToCamera;
    }

    // Only preserve the X and Z axis, ignore Y rotation.       
    public void BillboardXZ(Vector3 dirToCamera)
    {
        // Uses the current forward's horizontal length and keeps its Y, so the tilt is kept and
        // only the heading turns.
        Vector3 vectorOrigin = transform.forward;
        vectorOrigin.y = 0;

        // Grab a regular vector with updated XZ direction but no Y movement along the sphere
        Vector3 trueCamDir = (dirToCamera);
        trueCamDir.y = 0;
        Vector3 newXZVec = trueCamDir.normalized * vectorOrigin.magnitude;

        this.transform.forward = new Vector3(newXZVec.x, this.transform.forward.y, newXZVec.z);
    }

    // Use a static orientation, and set your own forwards point.
    public void StaticBillboard()
    {   
        // Ignores the camera and pins the object to a tilted pose near hex vertex 3, at 80% of the
        // vertex radius, a fixed height above the grid lines.
        transform.rotation = Quaternion.Euler(50, 0, 0);
        float centerRadius = AMapController.Instance.GetHexVertexRadius();
        Vector3 vertex = AMapController.GetHexVertex(3, centerRadius * 0.8f);
        transform.localPosition = vertex;

        float targetHeight = AMapController.Instance.GridLineHeight + 1.16f; 
        Vector3 targetPos = transform.position;
        targetPos.y = targetHeight; 
        transform.position = targetPos;
    }
}

}
