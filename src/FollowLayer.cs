/*
 * Copies the m_follow transform's world position onto this object every frame after init(true);
 * init(false) stops following.
 */
using UnityEngine;

public class FollowLayer : MonoBehaviour
{
	public Transform m_follow;

    private bool m_bFollow = false;

	// Update is called once per frame
	void Update () {
        if (m_follow && m_bFollow)
        {
            transform.position = m_follow.position;
        }
    }

    public void init(bool _follow)
    {
        m_bFollow = _follow;
        if (_follow)
        {
            transform.position = m_follow.position;
        }
    }
}
