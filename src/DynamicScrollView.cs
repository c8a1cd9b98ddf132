/*
 * Lays out copies of the m_item prefab as a grid under m_scrollContent, placing each item by its
 * child index and sizing the content rect to fit the rows. initialize_list rebuilds everything: it
 * records the starting content size, sets the direction, clears old children, instantiates
 * m_noOfItems items one at a time (each placed from the current child count), then sizes and
 * scrolls the view. add_new_element, delete_element with update_item_pos, and set_position change
 * the list afterwards. Layout depends on whether the ScrollRect is vertical or horizontal and on
 * m_direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DynamicScrollView : MonoBehaviour
{
	public int m_noOfItems;
	public GameObject m_item;
	public RectTransform m_scrollContent;
    public ScrollRect m_scrollRect;

	public Vector2 m_CellSize;
	public Vector2 m_Spacing;

    public int m_maxColumn = 1;

    /// <summary>
    /// Button listeners added in initialize_new_item read this field at click time, and they are
    /// attached only if it is already set when the items are created.
    /// </summary>
    UnityAction<Component> m_callback;

    private int m_direction = 1; // 1 : UP, -1 : DOWN

    /// <summary>
    /// Content width and height captured at the start of initialize_list; set_content_size takes
    /// the larger of these and the size the rows need.
    /// </summary>
    private float m_width = 0f;
    private float m_height = 0f;

    public UnityAction<Component> CallBack
    {
        set { m_callback = value; }
        get { return m_callback; }
    }
    
    void Awake()
	{
        
    }

	public void set_content_size()
    {
		float content_height = m_height;
        float content_width = m_width;
        // Row count is a ceiling division of children by columns: 7 children with m_maxColumn 3
        // give (7 + 2) / 3 = 3 rows.
        int noOfRow = ((m_scrollContent.transform.childCount + m_maxColumn - 1) / m_maxColumn);
        if (m_scrollRect.vertical)
		{
			// There is one more spacing than rows, so a gap is left at both ends: 3 rows of cell
			// height 100 with spacing 10 give 3*100 + 4*10 = 340.
			float y = noOfRow * m_CellSize.y + (noOfRow + 1) * m_Spacing.y;
			// When m_direction is -1, the larger of the needed and starting heights is stored
			// negated.
			content_height = m_direction * Mathf.Max((float)y, content_height);
		}

		if (m_scrollRect.horizontal)
		{
			// The horizontal case lays the same row count out along x.
			float x = noOfRow * m_CellSize.x + (noOfRow + 1) * m_Spacing.x;
            content_width = Mathf.Max(x, content_width);
		}
		m_scrollContent.sizeDelta = new Vector2(content_width, content_height);
	}

    public void initialize_list(bool dir = true)
    {
        // The rect is read before any child is created, so later sizing keeps at least this size.
        m_width = m_scrollContent.rect.width;
        m_height = m_scrollContent.rect.height;

        set_direction(dir);
        // Clearing must come first because each new item takes its position from the current child
        // count.
        clear_old_element();
        for (int i = 0; i < m_noOfItems; ++i)
        {
            initialize_new_item();
        }
        set_content_size();
        // A downward list (dir true) starts scrolled to the top (normalized 1) and an upward one
        // at the bottom; horizontally, a downward list starts at the right end.
        if (m_scrollRect.vertical == true && m_direction < 0)
        {
            m_scrollRect.verticalNormalizedPosition = 1;
        }
        else
        {
            m_scrollRect.verticalNormalizedPosition = 0;
        }
		if (m_scrollRect.horizontal == false || m_direction > 0)
		{
			m_scrollRect.horizontalNormalizedPosition = 0;
		}
		else
		{
			m_scrollRect.horizontalNormalizedPosition = 1;
		}

	}

    public void set_direction(bool bDown)
    {
        // true means down and gives m_direction -1; false gives 1.
        if (bDown)
        {
            m_direction = -1;
        }
        else
        {
            m_direction = 1;
        }
    }

    /// <summary>
    /// Re-places every existing child with the same formulas initialize_new_item uses, indexed by
    /// sibling position, so the remaining items can be packed again after delete_element.
    /// </summary>
    public void update_item_pos()
    {
        // tempCount centres the columns: with 3 columns it is 2, so columns 0, 1 and 2 get count
        // 1, 0 and -1. That places them one cell step left of the centre, at it, and right of it,
        // all shifted by half a spacing.
        float tempCount = (m_maxColumn + 1) * 0.5f;
        float temp = m_Spacing.x * 0.5f;
        if (m_scrollRect.horizontal)
        {
            temp = m_Spacing.y * 0.5f;
        }
        for (int i = 0; i < m_scrollContent.transform.childCount; ++i)
        {
            Vector2 pos = new Vector2(0f, 0f);
            int row = i / m_maxColumn;
            if (m_scrollRect.vertical == true)
            {
                float count = m_maxColumn - (i % m_maxColumn) - tempCount;
                pos.x = (-count * (m_CellSize.x + m_Spacing.x)) - temp;
                // Row r's centre is (r + 0.5) cells plus (r + 1) spacings from minus half the
                // content height, going up when m_direction is 1 and down when it is -1. Row 0
                // with cell 100 and spacing 10 sits 60 from that edge.
                pos.y = -(m_scrollContent.rect.height * 0.5f) + (m_direction * ((row + 0.5f) * m_CellSize.y + ((row + 1) * m_Spacing.y)));
            }
            else if (m_scrollRect.horizontal == true)
            {
                float count = (i % m_maxColumn) - tempCount + 1;
                pos.x = -(m_scrollContent.rect.width * 0.5f) + ((row + 0.5f) * m_CellSize.x + ((row + 1) * m_Spacing.x));
                pos.y = (-count * (m_CellSize.y + m_Spacing.y)) - temp;
            }
            m_scrollContent.transform.GetChild(i).localPosition = pos;
        }
    }

	void clear_old_element()
	{
		for (int i = m_scrollContent.transform.childCount - 1; 0 <= i; --i)
		{
			Destroy(m_scrollContent.transform.GetChild(i).gameObject);
		}
        // Destroy takes effect only at the end of the frame, so detaching is what makes childCount
        // zero right away for the items created next in the same call.
        m_scrollContent.transform.DetachChildren();
	}

    // _list should be sorted and reversed sorted.
    public void delete_element(List<int> _list, bool _sort = true)
    {
        if(_sort)
        {
            _list.Sort();
        }
        // Children are removed from the highest index down, so each lower index in the list still
        // points at the same child. Clearing the parent drops the child from childCount at once
        // even though Destroy is deferred; the remaining items keep their positions until
        // update_item_pos runs.
        for (int i = _list.Count - 1; 0 <= i; --i)
        {
            Transform temp = m_scrollContent.transform.GetChild(_list[i]);
            temp.parent = null;

            Destroy(temp.gameObject);
        }
    }

    void initialize_new_item()
    {
        GameObject item = Instantiate(m_item);

        if (m_callback != null)
        {
            // Every RectTransform in the new item's hierarchy is checked, so buttons nested
            // anywhere in the prefab get the callback.
            RectTransform[] rts = item.GetComponentsInChildren<RectTransform>();
            int length = rts.Length;
            for (int i = 0; i < length; ++i)
            {
                Button button = rts[i].GetComponent<Button>();
                if (button != null)
                {
                    // button is declared inside the loop, so each listener holds its own Button.
                    button.onClick.AddListener(() =>
                    {
                        m_callback.Invoke(button);
                    });
                }
            }
        }

        item.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 0.0f);
        item.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 0.0f);
        Vector2 pos = new Vector2(0, 0);

        float tempCount = (m_maxColumn + 1) * 0.5f;
        float temp = m_Spacing.x * 0.5f;
        if (m_scrollRect.horizontal)
        {
            temp = m_Spacing.y * 0.5f;
        }
        // Computed before SetParent, so childCount is the new item's own index: with 3 columns the
        // fifth item (count 4) goes to row 1, column 1.
        int row = m_scrollContent.transform.childCount / m_maxColumn;
		if (m_scrollRect.vertical == true)
        {
			float count = m_maxColumn - (m_scrollContent.transform.childCount % m_maxColumn) - tempCount;
			pos.x = (-count * (m_CellSize.x + m_Spacing.x)) - temp;
			pos.y = -(m_scrollContent.rect.height * 0.5f) + (m_direction * ((row + 0.5f) * m_CellSize.y + ((row + 1) * m_Spacing.y)));
		}
        else if(m_scrollRect.horizontal == true)
        {
			float count = (m_scrollContent.transform.childCount % m_maxColumn) - tempCount + 1;
			pos.x = -(m_scrollContent.rect.width * 0.5f) + ((row + 0.5f) * m_CellSize.x + ((row + 1) * m_Spacing.x));
			pos.y = (-count * (m_CellSize.y + m_Spacing.y)) - temp;
		}

        // The position is set after parenting, so it is local to m_scrollContent.
        item.transform.SetParent(m_scrollContent.transform, false);
        item.SetActive(true);
        item.transform.localPosition = pos;
    }

    public void set_position(int _index, float _time = 0.5f)
    {
        // Fewer than two items return early, which also keeps the divisor below nonzero.
        if (m_noOfItems <= 1)
        {
            return;
        }
        if(m_scrollRect.vertical == true)
        {
            float temp = m_scrollRect.verticalNormalizedPosition;
            // With 5 items, index 2 gives target 2 / 4 = 0.5.
            float target = (float)_index / (m_noOfItems - 1);
            if(temp == target)
            {
                return;
            }
            // A coroutine cannot be started on an inactive GameObject, so an inactive view jumps
            // straight to the target.
            if(gameObject.activeInHierarchy == true)
            {
                StartCoroutine(co_move_towards_vertical(_time, temp, target));
            }
            else
            {
                m_scrollRect.verticalNormalizedPosition = target;
            }
        }
        else
        {
            float temp = m_scrollRect.horizontalNormalizedPosition;
            float target = (float)_index / (m_noOfItems - 1);
            if (temp == target)
            {
                return;
            }
            if (gameObject.activeInHierarchy == true)
            {
                StartCoroutine(co_move_towards_horizontal(_time, temp, target));
            }
            else
            {
                m_scrollRect.horizontalNormalizedPosition = target;
            }
        }
    }

    IEnumerator co_move_towards_vertical(float time, float from, float target)
    {
        float i = 0.0f;
        // With time 0.5, i grows by 2 * deltaTime per frame and reaches 1 after about half a
        // second; Mathf.Lerp clamps i, so the last frame lands exactly on target.
        float rate = 1.0f / time;
        while (i < 1.0f)
        {
            i += rate * Time.deltaTime;
            m_scrollRect.verticalNormalizedPosition = Mathf.Lerp(from, target, i);
            yield return null;
        }
    }

    /// <summary>
    /// Same timing as co_move_towards_vertical, applied to the horizontal position.
    /// </summary>
    IEnumerator co_move_towards_horizontal(float time, float from, float target)
    {
        float i = 0.0f;
        float rate = 1.0f / time;
        while (i < 1.0f)
        {
            i += rate * Time.deltaTime;
            m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, target, i);
            yield return null;
        }
    }

    public void add_new_element()
    {
        // Appends after the existing items, grows the content, syncs m_noOfItems with the child
        // count and scrolls to the top.
        initialize_new_item();
        set_content_size();

        m_noOfItems = m_scrollContent.transform.childCount;
        m_scrollRect.verticalNormalizedPosition = 1f;
    }
}
