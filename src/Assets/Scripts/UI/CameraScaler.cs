using UnityEngine;

/// <summary>
/// Adjusts camera to screen size
/// </summary>
public class CameraScaler : MonoBehaviour
{
    [Header("Size")]
    public RectTransform canvasTransform; // Canvas transform
    public Vector2 targetScreenSize; // Base target screen size
    public float targetSize; // Base target size
    public float maxSize;
    
    [Header("Offset")]
    public Vector2 offsetRange; // Distance.Y from pinned position
    public Vector2 uiRange; // Distance.Y from pinned position
    public Vector2 aspectRange; // Aspect ratio in which to adjust
    public RectTransform uiTransform; // UI transform to adjust
    
    [Header("Updates")]
    public float maxUpdateRate; // Maximum update rate in seconds

    private Camera _camera; // Attached camera
    private Vector3 _position; // Camera position
    private Vector2 _lastSize; // Last size before adjust
    private float _lastChange; // Last size change
    private float _scaleFactor; // Scale factor for base size
    private float _aspectFactor; // Aspect factor for base size
    private float _aspectRange; // Aspect range
    
    /// <summary>
    /// Called once per frame
    /// </summary>
    private void Update()
    {
        if (Time.time - _lastChange < maxUpdateRate)
        {
            return;
        }

        // Reset before the size check, so the screen is polled at most once per maxUpdateRate,
        // whether or not it changed.
        _lastChange = Time.time;

        if (_lastSize.x == Screen.width && _lastSize.y == Screen.height)
        {
            return;
        }

        ConfigureCamera();
    }

    /// <summary>
    /// Configures camera based on screen size
    /// </summary>
    private void ConfigureCamera()
    {
        _lastSize.x = Screen.width;
        _lastSize.y = Screen.height;
        
        float aspect = _lastSize.y / _lastSize.x;
        // Height follows the screen's height/width ratio, so the visible half-width stays at
        // _scaleFactor unless clamped below.
        float size = _scaleFactor * aspect;

        float focus = Mathf.Clamp(aspect, aspectRange.x, aspectRange.y);
        // Maps the aspect within aspectRange to 0..1 for both lerps.
        focus = (focus - aspectRange.x) * _aspectRange;

        float offset = Mathf.Lerp(offsetRange.x, offsetRange.y, focus);

        // A maxSize of zero or less disables the clamp.
        if (size > maxSize && maxSize > 0f)
        {
            // Once clamped, shift left so the left edge stays at -_scaleFactor while the right
            // edge moves in.
            _position.x = -_scaleFactor + (maxSize / aspect);
            size = maxSize;
        }
        else
        {
            _position.x = 0f;
        }
        
        _camera.orthographicSize = size;
        
        // A camera y equal to orthographicSize puts the view's bottom edge at y = 0, before the
        // canvas-scaled offset.
        _position.y = size;
        _position.y += canvasTransform.sizeDelta.y / targetScreenSize.y * offset;

        if (uiTransform != null)
        {
            Vector2 anchor = Vector2.zero;
            anchor.x = uiTransform.anchoredPosition.x;
            anchor.y = Mathf.Lerp(uiRange.x, uiRange.y, focus);
            uiTransform.anchoredPosition = anchor;
        }
        
        transform.position = _position;
    }

    /// <summary>
    /// Called when object is started
    /// </summary>
    private void Start()
    {
        ConfigureCamera();
    }

    /// <summary>
    /// Called when object is initialized
    /// </summary>
    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _position = _camera.transform.position;
        
        _lastChange = Time.time;
        
        // aspectRange.y must exceed aspectRange.x; equal values divide by zero here.
        _aspectRange = 1f / (aspectRange.y - aspectRange.x);
        _aspectFactor = targetScreenSize.y / targetScreenSize.x;
        // Visible half-width in world units. Example: a 1080x1920 target with targetSize 10 gives
        // 10 / (1920 / 1080) = 5.625.
        _scaleFactor = targetSize / _aspectFactor;
    }
}
