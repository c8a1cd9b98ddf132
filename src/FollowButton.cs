using UnityEngine;

/*
    토이 프로젝트3 _ 문제집 품목에 대한 버튼 분리를 구현하기 위한 파일 
*/

public class FollowButton : MonoBehaviour {

    public RectTransform m_rectBoundry;       //표시영역 
    public Transform m_startPos;              //기준 포지션
    public Vector3 m_delta = Vector3.zero;    //변경 값

    

    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (m_startPos == null)
            return;
        

        // Target point moved into the boundary's local space, so it can be compared with rect
        // extents.
        Vector3 pos = m_rectBoundry.InverseTransformPoint(m_startPos.position + m_delta);

        // Each axis is clamped on its own, so the button slides along the edge instead of leaving
        // the area.
        if (pos.x > m_rectBoundry.rect.xMax)
            pos.x = m_rectBoundry.rect.xMax;

        else if (pos.x < m_rectBoundry.rect.xMin)
            pos.x = m_rectBoundry.rect.xMin;

        

        if (pos.y > m_rectBoundry.rect.yMax)
            pos.y = m_rectBoundry.rect.yMax;

        else if (pos.y < m_rectBoundry.rect.yMin)
            pos.y = m_rectBoundry.rect.yMin;        

        // Assigned as localPosition, which assumes this object's parent space matches
        // m_rectBoundry's.
        transform.localPosition = pos;
    }
}
