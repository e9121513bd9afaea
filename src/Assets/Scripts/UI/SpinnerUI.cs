/*
 * Turns the spinner around its Z axis at speed degrees per second.
 */
using UnityEngine;

public class SpinnerUI : MonoBehaviour
{
    public RectTransform spinner;
    public float speed;

    private float _degrees;
    
    
    private void Update()
    {
        _degrees += Time.deltaTime * speed;
        // Wrapping keeps the angle within one turn.
        if (_degrees > 360.0f)
            _degrees -= 360.0f;
        spinner.rotation = Quaternion.Euler(0.0f, 0.0f, _degrees);
    }


    private void Awake()
    {
        _degrees = 0.0f;
    }
}
