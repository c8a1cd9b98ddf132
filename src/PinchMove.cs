/*
 * Lets one finger or the mouse drag m_rectMove, and m_popup with it by the same offset, but only
 * after the pointer has travelled more than MAX_MOVE since the press, so small taps do not pan.
 * While this component is enabled it turns off the PinchZoom on m_rectMove. During a drag it
 * disables m_closeButton and re-enables it on release. Each move is bounded by limits that grow
 * with m_rectMove's scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinchMove : MonoBehaviour
{
    const float MAX_MOVE = 6.0f; // 안드로이드 기종에 따라 dpi가 다르기 때문에 비례해서 6으로 계산
    public Transform m_rectMove = null;
    public Transform m_popup = null;
    public Button m_closeButton;
    bool m_isTouch = false;
    bool m_isMove = false;
    float m_height = 0f;

    Vector2 m_delta = new Vector2();

    private void Start()
    {
        // Vertical limit at full scale: Screen.height 1080 gives (1920 - 1080) * 0.5 = 420.
        m_height = (1920 - Screen.height) * 0.5f;
    }

    private void OnEnable()
    {
        if(m_rectMove != null)
        {
            m_rectMove.GetComponent<PinchZoom>().enabled = false;
        }
    }

    private void OnDisable()
    {
        if (m_rectMove != null)
        {
            m_rectMove.GetComponent<PinchZoom>().enabled = true;
        }
    }

    private void Update()
    {
        // Any frame without exactly one touch ends the gesture; the first frame with one touch
        // only arms it and resets the summed delta.
        if (Input.touchCount == 1)
        {
            if (m_isMove)
            {
                update_move();
            }
            else
            {
                if (m_isTouch)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // deltaPosition is summed across frames, so a slow drag also crosses the
                        // threshold.
                        m_delta += Input.GetTouch(0).deltaPosition;
                        if (Vector2.Distance(Vector2.zero, m_delta) > MAX_MOVE)
                        {
                            m_isMove = true;
                            if (m_closeButton != null)
                            {
                                m_closeButton.enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    m_isTouch = true;
                    m_delta = Vector2.zero;
                }
            }
        }
        else
        {
            m_isTouch = false;
            m_isMove = false;

            if (m_closeButton != null)
            {
                m_closeButton.enabled = true;
            }
        }
    }

    private void OnMouseDown()
    {
        m_isTouch = true;
        // m_delta holds the last mouse point in mouse mode, not a summed delta.
        m_delta = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        if(m_isMove)
        {
            update_move_by_mouse();
        }
        else
        {
            if (m_isTouch)
            {
                // Distance is measured from the press point stored in OnMouseDown, as m_delta is
                // not updated until moving starts.
                if (Vector2.Distance(Input.mousePosition, m_delta) > MAX_MOVE)
                {
                    m_isMove = true;
                    if (m_closeButton != null)
                    {
                        m_closeButton.enabled = false;
                    }
                }
            }
        }
    }

    private void OnMouseUp()
    {
        m_isTouch = false;
        m_isMove = false;

        if (m_closeButton != null)
        {
            m_closeButton.enabled = true;
        }
    }

    private void update_move()
    {
        if (Input.GetTouch(0).phase == TouchPhase.Moved)
        {
            // Get movement of the finger since last frame
            Vector2 touchDeltaPosition = Input.GetTouch(0).deltaPosition;

            Vector3 tempPos = m_rectMove.localPosition;
            tempPos += new Vector3(touchDeltaPosition.x, touchDeltaPosition.y);

            Vector3 scale = m_rectMove.localScale;

            // Lerp clamps its fraction: scale 0.8 or below allows no x movement, 1.5 or above
            // allows up to 560 either way, and 1.15 allows 280. A step that would leave the bounds
            // is dropped whole rather than clamped, and the popup stays put too.
            float maxX = Mathf.Lerp(0, 560, (scale.x - 0.8f) / 0.7f);
            if (-maxX > tempPos.x) { return; } if (maxX < tempPos.x) { return; }
            float maxY = Mathf.Lerp(0, m_height, (scale.y - 0.8f) / 0.7f);
            if (-maxY > tempPos.y) { return; } if (maxY < tempPos.y) { return; }
            m_rectMove.localPosition = tempPos;

            if (m_popup != null)
            {
                m_popup.localPosition += new Vector3(touchDeltaPosition.x, touchDeltaPosition.y);
            }
        }
    }

    private void update_move_by_mouse()
    {
        Vector2 touchDeltaPosition = (Vector2)Input.mousePosition - m_delta;
        // m_delta is updated before the bounds check, so the movement of a rejected frame is
        // discarded instead of being applied on a later frame.
        m_delta = Input.mousePosition;

        Vector3 tempPos = m_rectMove.localPosition;
        // Offset is measured from the mouse point of the previous drag frame.
        tempPos += new Vector3(touchDeltaPosition.x, touchDeltaPosition.y);

        Vector3 scale = m_rectMove.localScale;

        float maxX = Mathf.Lerp(0, 560, (scale.x - 0.8f) / 0.7f);
        if (-maxX > tempPos.x) { return; } if (maxX < tempPos.x) { return; }
        float maxY = Mathf.Lerp(0, m_height, (scale.y - 0.8f) / 0.7f);
        if (-maxY > tempPos.y) { return; } if (maxY < tempPos.y) { return; }
        m_rectMove.localPosition = tempPos;

        if (m_popup != null)
        {
            m_popup.localPosition += new Vector3(touchDeltaPosition.x, touchDeltaPosition.y);
        }
    }
}
