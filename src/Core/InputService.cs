using UnityEngine;

namespace Core
{
	/// <summary>
	/// Tracks horizontal mouse drags in scaled screen units. Only dx and vx change per frame, and
	/// dy and vy stay at the zero set by Reset.
	/// </summary>
	public class InputService : MonoBehaviour
	{
        /// <summary>
        /// Converts pixels to input units. Example: a 100-pixel drag gives dx 1.5.
        /// </summary>
        public const float InputSensitivity = 0.015f;

        public Camera cam;

        private float mousePrevX;
        private float mousePrevY;

        private Move move;
        private float LastTime;

        // A Plane to raycast against - the XY plane at Z 0
        private Plane xy;
        private void Start()
		{
			if (cam == null)
				cam = Camera.main;

            //Prepare the plane we raycast against
            xy = new Plane(Vector3.forward, new Vector3(0, 0, 0));
            Reset();
        }

        public Move GetInput()
        {
            move.pressed = Input.GetButton("Fire1");
            move.released = Input.GetMouseButtonUp(0);

            if (Input.GetMouseButton(0))
            {
                Vector3 mousePos = Input.mousePosition * InputSensitivity;
                // -1 means there is no previous sample. On the first frame of a press, dx stays 0
                // and vx keeps its last value.
                if (mousePrevX != -1)
                {
                    move.dx = mousePos.x - mousePrevX;

                    float dTime = Time.time - LastTime;
                    move.vx = move.dx / dTime;
                }
                mousePrevX = mousePos.x;
                LastTime = Time.time;
            }
            else
            {
                mousePrevX = -1;
                move.dx = 0;
            }

            return move;
        }

        public void Reset()
        {
            mousePrevX = -1;
            move.dx = move.dy = 0;
            move.vx = move.vy = 0;
        }

        public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition)
        {
            // Generate a ray from the cursor position
            Ray ray = cam.ScreenPointToRay(screenPosition);

            // Determine the point where the cursor ray intersects the plane.
            // This uses Plane.Raycast to trace the ray and find the
            //  point of intersection.
            float distance;
            // The return value is ignored, so a ray that misses the plane still returns a point at
            // whatever distance Raycast reported.
            xy.Raycast(ray, out distance);

            return ray.GetPoint(distance);
        }
    }
}
