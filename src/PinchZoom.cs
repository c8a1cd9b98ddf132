/*
 * Scales a UI object between MIN_SCALE and MAX_SCALE from a two-finger pinch, then keeps its local
 * position inside a box that grows with the scale. Update starts a pinch when two touches appear
 * by saving the finger distance as a baseline and disabling the scroll view, and it re-enables
 * scrolling when the touch count changes. check_for_multi_touch turns the change in distance into
 * a scale, clamps it and then clamps the position. The public methods set the scale directly or
 * clamp a given position, and all of them read the shared m_scale.
 */
using UnityEngine;
using UnityEngine.UI;

/*
    토이 프로젝트3 _ 문제집 품목에 대한 핀치줌을 구현하기 위한 파일   
*/

public class PinchZoom : MonoBehaviour {

    const float MAX_SCALE = 1.5f;      //최대 크기
    const float MIN_SCALE = 0.8f;      //최소 크기

    public ScrollRect m_scrollRect;       //스크롤 뷰에 대한 참조
    
    /// <summary>
    /// Finger distance at which the pinch gives scale 1.0; each extra 640 pixels of spread adds 1.0
    /// to the scale.
    /// </summary>
    float m_baseDist;               //스케일 변경에 사용되는 기준 값
    Vector3 m_scale = Vector3.one;  //기본 스케일
    bool m_isScale = false;         //현재 스케일링 중인지 판단하기 위한 값

    float m_scaleValue = 1.0f;      //스케일 변환에 필요한 값

    /// <summary>
    /// Vertical pan limit at MAX_SCALE; horizontal panning uses a fixed 560 instead.
    /// </summary>
    float m_height;


    // Use this for initialization
    void Start()
    {
        // Half the gap between 1920 and the screen height, so a 1280-pixel-high screen gives 320.
        m_height = (1920 - Screen.height) * 0.5f;
    }

	// Update is called once per frame
	void Update ()
    {
        //-------------------------------------------- 
        //  이미지의 스케일 조정에 필요한 연산을 담당
        //--------------------------------------------

        //--- 터치의 개수가 2개일 경우 ---
        if (Input.touchCount == 2)
        {
            //스케일링중일 경우
            if(m_isScale)
            {
                check_for_multi_touch();
            }
            //스케일링중이 아닐 경우
            else
            {
                // On the first two-touch frame the scale is not changed; only the baseline is
                // recorded, and the scroll view is turned off so it does not move with the pinch.
                m_isScale = true;
                m_scrollRect.enabled = false;
                m_baseDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            }
        }            
        //--- 그 이외의 경우 ---
        else
        {
            // Any touch count other than two ends the pinch, so a later pinch takes a fresh
            // baseline.
            m_isScale = false;
            m_scrollRect.enabled = true;
        }
    }
    
    void check_for_multi_touch()
    {
        //손가락 중 하나라도 움직일 경우에만 실행
        if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
        {
            float dist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

            // Example: baseline 300 and distance 620 give (620 - 300 + 640) / 640 = 1.5.
            m_scaleValue = (dist - m_baseDist + 640.0f) / 640.0f;

            m_scale.x = m_scaleValue;
            m_scale.y = m_scaleValue;
            
            if(MAX_SCALE < m_scaleValue)
            {
                m_scale.x = MAX_SCALE;
                m_scale.y = MAX_SCALE;

                // Rebases so the current distance maps exactly to MAX_SCALE, which makes pinching
                // inward shrink at once instead of first undoing the overshoot.
                m_baseDist = dist + 640.0f - MAX_SCALE * 640.0f;
            }
            else if(m_scaleValue < MIN_SCALE)
            {
                m_scale.x = MIN_SCALE;
                m_scale.y = MIN_SCALE;

                m_baseDist = dist + 640.0f - MIN_SCALE * 640.0f;
            }
            
            //데이터의 갱신
            transform.localScale = m_scale;
            
            // Horizontal limit grows linearly from 0 at MIN_SCALE to 560 at MAX_SCALE; scale 1.15
            // gives 280.
            float pos_x = Mathf.Lerp(0.0f, 560.0f, (m_scale.x - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
            // Despite its name, pos_y holds the x coordinate, which is clamped to the range -pos_x
            // to pos_x.
            float pos_y = transform.localPosition.x;

            //영역을 축소
            if(-pos_x > pos_y)       
                pos_y = -pos_x;

            //영역을 축소
            else if (pos_x < pos_y)
                pos_y = pos_x;
            //------------------------------

            float pos_h = Mathf.Lerp(0.0f, m_height, (m_scale.y - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
            float pos_h2 = transform.localPosition.y;

            //영역을 축소
            if (-pos_h > pos_h2)
                pos_h2 = -pos_h;

            //영역을 축소
            else if (pos_h < pos_h2)
                pos_h2 = pos_h;
            //------------------------------

            transform.localPosition = new Vector3(pos_y, pos_h2);
        }
    }

    //스케일 변경
    public void on_set_scale(float _scale)
    {
        //현재 보다 축소될 경우
        if(m_scale.x > _scale)
        {
            // Shrinking narrows the pan limits, so the position is reset to the centre; _scale
            // itself is not clamped here.
            transform.localPosition = Vector3.zero;
        }
            
        m_scale = new Vector3(_scale, _scale);
        transform.localScale = m_scale;
    }
    public void on_set_scale_min()
    {
        // At MIN_SCALE both limits are 0, so the clamp below always moves the object to the
        // origin.
        m_scale = new Vector3(MIN_SCALE, MIN_SCALE);
        transform.localScale = m_scale;

        float pos_x = Mathf.Lerp(0.0f, 560.0f, (m_scale.x - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_y = transform.localPosition.x;

        //영역을 축소
        if (-pos_x > pos_y)
            pos_y = -pos_x;

        //영역을 축소
        else if (pos_x < pos_y)
            pos_y = pos_x;
        //------------------------------

        float pos_h = Mathf.Lerp(0.0f, m_height, (m_scale.y - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_h2 = transform.localPosition.y;

        //영역을 축소
        if (-pos_h > pos_h2)
            pos_h2 = -pos_h;

        //영역을 축소
        else if (pos_h < pos_h2)
            pos_h2 = pos_h;
        //------------------------------

        transform.localPosition = new Vector3(pos_y, pos_h2);
    }
    public void on_set_scale_1()
    {
        // Scale 1.0 gives t = 0.2 / 0.7, about 0.286, so the x limit is 160 and the y limit is
        // about 0.286 times m_height.
        m_scale = new Vector3(1.0f, 1.0f);
        transform.localScale = m_scale;

        float pos_x = Mathf.Lerp(0.0f, 560.0f, (m_scale.x - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_y = transform.localPosition.x;

        //영역을 축소
        if (-pos_x > pos_y)
            pos_y = -pos_x;

        //영역을 축소
        else if (pos_x < pos_y)
            pos_y = pos_x;
        //------------------------------

        float pos_h = Mathf.Lerp(0.0f, m_height, (m_scale.y - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_h2 = transform.localPosition.y;

        //영역을 축소
        if (-pos_h > pos_h2)
            pos_h2 = -pos_h;

        //영역을 축소
        else if (pos_h < pos_h2)
            pos_h2 = pos_h;
        //------------------------------

        transform.localPosition = new Vector3(pos_y, pos_h2);
    }

    public void on_set_scale_max()
    {
        // The position is not clamped again here, because the limits are widest at MAX_SCALE.
        m_scale = new Vector3(MAX_SCALE, MAX_SCALE);
        transform.localScale = m_scale;
    }

    public void set_pos(Vector3 _pos)
    {
        transform.localPosition = set_available_pos(_pos);
    }

    /// <summary>
    /// Applies the same scale-dependent clamp as the pinch code, but to a given position; z is
    /// returned as 0.
    /// </summary>
    public Vector3 set_available_pos(Vector3 _pos)
    {
        float pos_x = Mathf.Lerp(0.0f, 560.0f, (m_scale.x - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_y = _pos.x;

        //영역을 축소
        if (-pos_x > pos_y)
            pos_y = -pos_x;

        //영역을 축소
        else if (pos_x < pos_y)
            pos_y = pos_x;
        //------------------------------

        float pos_h = Mathf.Lerp(0.0f, m_height, (m_scale.y - MIN_SCALE) / (MAX_SCALE - MIN_SCALE));
        float pos_h2 = _pos.y;

        //영역을 축소
        if (-pos_h > pos_h2)
            pos_h2 = -pos_h;

        //영역을 축소
        else if (pos_h < pos_h2)
            pos_h2 = pos_h;
        //------------------------------

        return new Vector3(pos_y, pos_h2);
    }

    /// <summary>
    /// Clamps using size-based limits: the x limit matches the lerp at 0.8, 1.0 and 1.5 (0, 160,
    /// 560), while the y limit depends on Screen.height.
    /// </summary>
    public Vector3 get_available_pos(Vector3 _pos)
    {
        //x축 가능한 영역
        float h_pos = (1600.0f * m_scale.x - 1280.0f) * 0.5f;
        float pos_x = _pos.x;

        //영역을 축소
        if (-h_pos > pos_x)
            pos_x = -h_pos;

        //영역을 축소
        else if (h_pos < pos_x)
            pos_x = h_pos;
        //-----------------------------

        //y축 가능한 영역
        float v_pos = (1280.0f * m_scale.y - Screen.height) * 0.5f;
        float pos_y = _pos.y;

        //영역을 축소
        if (-v_pos > pos_y)
            pos_y = -v_pos;

        //영역을 축소
        else if (v_pos < pos_y)
            pos_y = v_pos;
        //-----------------------------

        return new Vector3(pos_x, pos_y);
    }

}
