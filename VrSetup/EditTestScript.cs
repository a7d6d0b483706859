/*
 * Rotates the object by mouse drag. While the left button is held, a mostly horizontal drag turns
 * it about the world up axis and a mostly vertical drag tilts its local x angle, at 0.1 degree per
 * pixel.
 */
using UnityEngine;

public class EditTestScript : MonoBehaviour
{
    // Start is called before the first frame update
    private Vector2 oldPosition;
    private Vector2 newPosition;

    private bool isPressLeft = false;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetMouseButton(0))
        {
            // The first held frame only records the start position, so the first delta does not
            // come from an earlier drag.
            if (!isPressLeft)
            { 
                oldPosition = Input.mousePosition;
                isPressLeft = true;
                return;
            }
            newPosition = Input.mousePosition;

            // Horizontal wins only when it moved more than vertical and by over 0.5 pixel; dx 10
            // with dy 3 rotates by (0,-1,0) degrees.
            if (Mathf.Abs(newPosition.x - oldPosition.x) > Mathf.Abs(newPosition.y - oldPosition.y)
                && Mathf.Abs(newPosition.x - oldPosition.x) > 0.5f)
            {
                // 移动摄像机
                transform.Rotate(Vector3.down * (newPosition.x - oldPosition.x) * 0.1f, Space.World);
            }
            // When dx equals dy, neither rotation applies.
            if (Mathf.Abs(newPosition.x - oldPosition.x) < Mathf.Abs(newPosition.y - oldPosition.y)
                && Mathf.Abs(newPosition.y - oldPosition.y) > 0.5f)
            {
                // 移动摄像机
                float angleX = (transform.localEulerAngles + Vector3.right * (newPosition.y - oldPosition.y) * 0.1f).x;
                transform.localEulerAngles = new Vector3(angleX, transform.localEulerAngles.y, transform.localEulerAngles.z);
            }
            // Each frame then uses only the movement since the previous frame.
            oldPosition = newPosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isPressLeft = false;
        }
    }
}
