/*
 * Draws a projectile arc in a `LineRenderer`. `SetPositions` places `resolution` points at even
 * time steps, from the launch point down to height `target`. `Awake` must run first, to allocate
 * the points and precompute the divisor.
 */
using UnityEngine;

public class Guide : MonoBehaviour
{
   [Header("Rendering")] 
   public int resolution;
   public float depth;
   
   [Header("Physics")]
   public float gravity;
   public float target;

   private LineRenderer _line;
   private Vector3[] _positions;
   private float _divisor;

   public void SetPositions(float x0, float y0, float vx0, float vy0)
   {
      // This solves `y0 + vy0*t + 0.5*gravity*t² = target` for the later root. Example: gravity
      // -10, `y0` = `target` and `vy0` = 10 give term 10 and t = (-10 - 10) / -10 = 2.
      var term = Mathf.Sqrt(vy0 * vy0 - 2f * gravity * (y0 - target));
      // The divisor turns the landing time into a step of t/(resolution-1), so the last point
      // lands exactly on `target`. With 5 points and t = 2, the step is 0.5.
      var timeStep = (-vy0 - term) * _divisor;

      for (var i = 0; i < resolution; ++i)
      {
         var t = i * timeStep;
         _positions[i].x = x0 + vx0 * t;
         _positions[i].y = y0 + vy0 * t + 0.5f * gravity * t * t;
         _positions[i].z = depth;
      }

      _line.SetPositions(_positions);
   }

   private void Awake()
   {
      _line = GetComponent<LineRenderer>();
      _line.positionCount = resolution;
      _positions = new Vector3[resolution];
      _divisor = 1f / (gravity * (resolution - 1));
   }
}
