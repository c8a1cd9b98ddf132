/*
 * Lays out a chapter map of mission gates and chooses which chapter opens when the lobby starts.
 * Start sizes the scroll clamp from the screen aspect and refreshes the chapter lock and shadow
 * markers through init_mission. It then advances or restores Globals.m_level and selects that
 * chapter's toggle, which leads to on_go_chapter. on_go_chapter places each gate under its area
 * root, copies the gate positions into the spline points and scrolls the map to centre on the
 * gates. m_prevStartMapID skips a repeat layout of the same chapter; init_mission resets it to -1
 * so the next chapter call lays out again.
 */
using System.Collections;
using System.Collections.Generic;
using BezierSolution;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MenuMission : MonoBehaviour
{
	// Public member variables.
	public RectTransform m_rtScrollMap;
	public RectTransform m_rtScrollList;
	public Transform m_trScrollContent;

	public Transform[] m_chapters;

	public MenuMapGate[] m_mapGates;
	public BezierSpline m_spline;

	public int MAX_MAP_COUNT_IN_CHAPTER = 5;
	/// <summary>
	/// Half-range for the horizontal map scroll; Start recomputes it as 1065 minus half the screen
	/// width, measured on a 720-high scale.
	/// </summary>
	float m_limit = 425.00f;
	private int m_curChapterID = 1;
	private float m_prevStartMapID = -1.00f;

	// Use this for initialization
	IEnumerator Start ()
	{
		m_spline.Initialize(5);
		// This is integer math on the screen size. For 1920x1080 it gives 1280, so m_limit becomes
		// 1065 - 640 = 425, the same as the field's default.
		float w = Screen.width * 720 / Screen.height;
		m_limit = 1065f - w / 2f;
		yield return null;
		init_mission();

		yield return new WaitForSeconds(0.50f);
		if (Globals.instance().m_isBattle)
		{
			if (Globals.instance().m_isWinBattle)
			{
				// After a win, the level moves on only when the next level has clear state 0.
				if (Globals.instance().get_clear_state_star(Globals.instance().m_level + 1) == 0)
				{
					Globals.instance().m_level++;
				}
			}
		}
		else
		{
			// Outside a battle, the map opens on the last map id that Globals reports.
			Globals.instance().m_level = Globals.instance().get_last_map_id();
		}

		if (Globals.instance().m_level > Globals.instance().m_stageMax)
		{
			Globals.instance().m_level = Globals.instance().m_stageMax;
		}

		Globals.instance().m_isBattle = false;
		Globals.instance().m_isWinBattle = false;

		// Chapters hold five levels each: level 7 gives (7-1)/5+1 = 2.
		int chpt = (Globals.instance().m_level - 1) / 5 + 1;
		Toggle chapter = m_chapters[chpt - 1].GetComponent<Toggle>();
		if (chapter)
		{
			// Setting isOn to the value it already has raises no change event, so a toggle that is
			// already on is handled by calling on_go_chapter directly.
			if (chapter.isOn)
			{
				on_go_chapter(chpt);
			}
			else
			{
				chapter.isOn = true;
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void init_mission()
	{
		m_prevStartMapID = -1.00f;
		// This is the zero-based index of the highest unlocked chapter, and chapters with a
		// greater index show the lock. For example, a last map of 12 gives (12-1)/5 = 2, which
		// locks index 3 and up.
		int maxChapter = (Globals.instance().get_last_map_id() - 1) / MAX_MAP_COUNT_IN_CHAPTER;
		for (int i = 0; i < m_chapters.Length; i++)
		{
			Transform shadow = m_chapters[i].Find("Image_Shadow");
			Transform lock2 = m_chapters[i].Find("Raw_Lock");

			lock2.gameObject.SetActive(maxChapter < i);

			int mapID = i * MAX_MAP_COUNT_IN_CHAPTER + 1;
			bool shadowState = true;
			// The shadow stays on unless one of the chapter's five maps has clear state 5; this
			// loop counts five maps, not MAX_MAP_COUNT_IN_CHAPTER.
			for (int j = 0; j < 5; j++)
			{
				if (Globals.instance().get_clear_state_star(mapID + j) == 5)
				{
					shadowState = false;
					break;
				}
			}
			shadow.gameObject.SetActive(shadowState);
		}
	}

	/// <summary>
	/// Same gate layout as on_go_chapter, but for m_curChapterID. It always re-places the gates and
	/// redraws the spline, and re-scrolls the map only when the chapter start has changed.
	/// </summary>
	private void update_chapter_gate()
	{
		int tr = 0;
		int startMapID = ((m_curChapterID - 1) * MAX_MAP_COUNT_IN_CHAPTER) + 1;
		float posGateEx = 0;

		for (int i = 0; i < m_mapGates.Length; i++)
		{
			int mapID = startMapID + i;
			_MapSelectInfo mls = MapSelectInfoLoader.instance().find_stage_by_id(mapID);

			tr = mls.areaID;

			if (i == 0)
			{
				Camera.main.transform.localPosition = new Vector3(mls.cx, mls.cy, mls.cz);
			}

			m_mapGates[i].init_map_gate(mapID);
			m_mapGates[i].transform.SetParent(SceneLobby.instance().m_canvasAreaRoots[tr].transform, false);
			m_mapGates[i].transform.localPosition = new Vector3(mls.x, mls.y, 0.00f);
			// Spline point i follows gate i; Start initializes the spline with five points.
			m_spline[i].position = m_mapGates[i].transform.position;

			// Sums each gate's x in map-local space; the negated average below then scrolls the
			// map so the gates' midpoint sits at the centre.
			posGateEx += m_rtScrollMap.InverseTransformPoint(m_mapGates[i].transform.position).x;
		}

		if (m_prevStartMapID != startMapID)
		{
			m_prevStartMapID = startMapID;

			// The sum becomes the negative mean and is then clamped to plus or minus m_limit. For
			// example, a mean of 500 becomes -500 and is clamped to -425.
			posGateEx /= -m_mapGates.Length;

			if (posGateEx > m_limit)
			{
				posGateEx = m_limit;
			}
			else if (posGateEx < -m_limit)
			{
				posGateEx = -m_limit;
			}
			if (m_rtScrollMap)
			{
				m_rtScrollMap.localPosition = new Vector3(posGateEx, 0.00f);
			}
		}

		m_spline.DrawSplineWithLineRenderer(true);
	}

	public void on_go_map(int _level)
	{
		// Each chapter row is 492 units tall: level 11 gives chapter index 2 and an offset of 984.
		int curChapterID = (_level - 1) / 5;
		float offsetY = curChapterID * 492.00f;

		m_trScrollContent.localPosition = new Vector3(0.00f, offsetY);
	}

	public void on_go_chapter(Toggle _toggle)
	{
		if (!_toggle.isOn)
		{
			return;
		}
		// The toggle's object name must parse as the chapter number, or int.Parse throws.
		on_go_chapter(int.Parse(_toggle.name));
	}

	public void on_go_chapter(int _curChapterID)
	{
		int startMapID = ((_curChapterID - 1) * MAX_MAP_COUNT_IN_CHAPTER) + 1;
		// If the start map matches the last layout, nothing is redone, including the spline
		// redraw.
		if (m_prevStartMapID != startMapID)
		{
			m_prevStartMapID = startMapID;

			int tr = 0;
			float posGateEx = 0;

			for (int i = 0; i < m_mapGates.Length; i++)
			{
				int mapID = startMapID + i;
				_MapSelectInfo mls = MapSelectInfoLoader.instance().find_stage_by_id(mapID);

				tr = mls.areaID;

				if (i == 0)
				{
					Camera.main.transform.localPosition = new Vector3(mls.cx, mls.cy, mls.cz);
				}

				m_mapGates[i].init_map_gate(mapID);
				m_mapGates[i].transform.SetParent(SceneLobby.instance().m_canvasAreaRoots[tr].transform, false);
				m_mapGates[i].transform.localPosition = new Vector3(mls.x, mls.y, 0.00f);
				m_spline[i].position = m_mapGates[i].transform.position;

				posGateEx += m_rtScrollMap.InverseTransformPoint(m_mapGates[i].transform.position).x;
			}

			posGateEx /= -m_mapGates.Length;

			if (posGateEx > m_limit)
			{
				posGateEx = m_limit;
			}
			else if (posGateEx < -m_limit)
			{
				posGateEx = -m_limit;
			}

			if (m_rtScrollMap)
			{
				m_rtScrollMap.localPosition = new Vector3(posGateEx, 0.00f);
			}
			m_spline.DrawSplineWithLineRenderer(true);
		}
	}
}
