using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(Camera))]
public class CameraFollow : MonoBehaviour
{
    [SerializeField] public GameObject target; // This object will be followed by camera.

    [SerializeField] protected AnimationCurve moveSpeedCurve;
    [SerializeField, Range(0.1f, 100.0f)] protected float maxSpeedScale = 1.0f;
    [SerializeField, Range(0.0f, 100.0f)] protected float maxDistScale = 1.0f; // When offset exceeds maxDistScale, player is using max speed.
    [SerializeField, Range(0.0f, 100.0f)] protected float maxDistLimit = 10.0f; // If offset exceeds maxDistlimit, camera will instantly follow target.
    
    [SerializeField, Range(0.0f, 100.0f)] protected float tolerateMinDist; // When offset is under tolerateMinDist, camera stop follow target. Especially when this is bigger than 0, camera will not aim at center of the target, so there is a margin when target is approaching the left-down limit.
    [SerializeField] public Transform mapLeftDownTf; // The tile below and at left side of the left-bottom tile of the map.
    [SerializeField] public Transform mapRightUpTf; // The tile above and at right side of the right-up tile of the map.

    protected float halfScreenWidth; // world unit.
    protected float halfScreenHeight; // world unit.

    /// <summary>
    /// Calculate the half size of screen.
    /// </summary>
    protected void InitHalfScreenSize()
    {
        PixelPerfectCamera pixelPerfectCamera = GetComponent<PixelPerfectCamera>();

        if(pixelPerfectCamera != null)
        {
            // The 1.0f forces float division of the two ints. Example: refResolutionX 320 and
            // assetsPPU 16 give 320 / 16 / 2 = 10 world units. Without a PixelPerfectCamera both
            // halves stay 0, so the clamp uses the map edges directly.
            halfScreenWidth = 1.0f * pixelPerfectCamera.refResolutionX / pixelPerfectCamera.assetsPPU / 2;
            halfScreenHeight = 1.0f * pixelPerfectCamera.refResolutionY / pixelPerfectCamera.assetsPPU / 2;
        }
    }

    /// <summary>
    /// Position wrapper.
    /// This position should not exceed the limit.
    /// </summary>
    /// <param name="toPos">The destination position.</param>
    protected void SetPos(Vector3 toPos)
    {
        // Only x and y follow the target; z is kept so the camera stays at its own depth.
        float curZ = transform.position.z;
        
        Rect mapRect = new();
        mapRect.min = mapLeftDownTf.transform.position;
        mapRect.max = mapRightUpTf.transform.position;
        
        // If the map is not wider than the screen, the clamp range would be inverted, so the
        // camera is centred on the map instead. Example: xMin 0, xMax 30, half width 10 gives x
        // clamped to [10, 20].
        float destX = mapRect.width > 2 * halfScreenWidth ? Mathf.Clamp(toPos.x, mapRect.xMin + halfScreenWidth, mapRect.xMax - halfScreenWidth) : (mapRect.xMin + mapRect.xMax) / 2;
        float destY = mapRect.height > 2 * halfScreenHeight ? Mathf.Clamp(toPos.y, mapRect.yMin + halfScreenHeight, mapRect.yMax - halfScreenHeight) : (mapRect.yMin + mapRect.yMax) / 2;

        transform.position = new(destX, destY, curZ);
    }

    protected void Awake()
    {
        // Half sizes must be set before the first SetPos, because the clamp depends on them.
        InitHalfScreenSize();
        if(target != null)
        {
            SetPos(target.transform.position);
        }
    }

    protected void Update()
    {
        if(target != null)
        {
            Vector3 offset = target.transform.position - transform.position;
            // Depth difference is ignored so that only the planar distance drives the follow
            // speed.
            offset.z = 0;
            float dist = offset.magnitude;

            if(dist > maxDistLimit)
            {
                // Moves just enough to leave the target exactly maxDistLimit away, before map
                // clamping.
                float toMove = dist - maxDistLimit;
                SetPos(transform.position + offset.normalized * toMove);
            }
            else if(dist > tolerateMinDist)
            {
                // The curve input is 0 at the tolerance edge and 1 once the offset exceeds the
                // tolerance by maxDistScale.
                float toMove = Utils.CurveValue(moveSpeedCurve, (dist - tolerateMinDist) / maxDistScale, maxSpeedScale) * Time.deltaTime;
                // Caps the step so the camera stops on the tolerance ring instead of overshooting
                // it.
                toMove = Mathf.Min(dist - tolerateMinDist, toMove);
                SetPos(transform.position + offset.normalized * toMove);
            }
        }
    }
}
