using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers the level's ball types, one button per type showing its icon and count. A press hands
/// the ball to the level; the selector then closes, unless that type has none left (the level
/// offers a rewarded video for it instead).
/// </summary>
public class HudBallSelector2 : MonoBehaviour
{
	public delegate void SELECT_OBSERVER(BallMeta ballMeta);
	public delegate void CLOSE_OBSERVER();

	/// <summary>
	/// Horizontal step between the buttons, in HUD units.
	/// </summary>
	const float kCellOffset = 160;

	/// <summary>
	/// Template button, hidden at start; its Image shows the ball's icon and its Text child the
	/// count.
	/// </summary>
	[SerializeField]
	private Button m_cellPrototype = null;

	private Level.BallSetNode[] m_ballSet = null;
	private Button[] m_cells = null;
	private SELECT_OBSERVER m_onSelect = null;
	private CLOSE_OBSERVER m_onClosed = null;
	private bool m_hasInfiniteBalls = false;

	private void Start()
	{
		m_cellPrototype.gameObject.SetActive(false);
	}

	public void selectBalls(Level.BallSetNode[] ballSet, SELECT_OBSERVER onSelect, CLOSE_OBSERVER onClosed)
	{
		m_ballSet = ballSet;
		m_onSelect = onSelect;
		m_onClosed = onClosed;
		m_cells = new Button[ballSet.Length];

		for (int i = 0; i < ballSet.Length; i++)
		{
			Level.BallSetNode node = ballSet[i];
			Button cell = Instantiate(m_cellPrototype, m_cellPrototype.transform.parent);
			cell.transform.localPosition = m_cellPrototype.transform.localPosition + new Vector3(i * kCellOffset, 0f, 0f);
			cell.gameObject.SetActive(true);
			cell.GetComponent<Image>().sprite = node.ballResource.ballIconResource.sprite;
			cell.onClick.AddListener(() =>
			{
				select(node);
			});
			m_cells[i] = cell;
			writeCount(i);
		}
	}

	private void select(Level.BallSetNode node)
	{
		// With none left the level only shows the video, so the choice stays open (even if its reward
		// arrives during the call).
		bool placesBall = node.numberOfBalls > 0 || m_hasInfiniteBalls;
		m_onSelect(node.ballMeta);
		if (placesBall)
		{
			close();
		}
	}

	private void close()
	{
		foreach (Button cell in m_cells)
		{
			Destroy(cell.gameObject);
		}
		CLOSE_OBSERVER onClosed = m_onClosed;
		m_ballSet = null;
		m_cells = null;
		m_onSelect = null;
		m_onClosed = null;

		onClosed();
	}

	private void writeCount(int index)
	{
		m_cells[index].GetComponentInChildren<Text>().text = m_ballSet[index].numberOfBalls.ToString();
	}

	/// <summary>
	/// The level has already added the balls to its set; the open selector shows the new count.
	/// </summary>
	public void ballAddedViaReward(BallMeta ballMeta, int amount)
	{
		if (null == m_ballSet)
		{
			return;
		}

		for (int i = 0; i < m_ballSet.Length; i++)
		{
			if (m_ballSet[i].ballMeta == ballMeta)
			{
				writeCount(i);
			}
		}
	}

	/// <summary>
	/// Tutorial mode: counts are not spent, so any press closes the choice.
	/// </summary>
	public bool hasInfiniteBalls
	{
		get
		{
			return m_hasInfiniteBalls;
		}

		set
		{
			m_hasInfiniteBalls = value;
		}
	}
}
