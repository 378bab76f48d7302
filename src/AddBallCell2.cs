/*
 * Drives one row of a ball picker where the player chooses how many copies of a ball to add, from
 * zero up to maxBallsCount. The owner sets maxBallsCount first and then ballMeta, which looks up
 * the saved upgrade level and prefab resource and shows the row as locked or usable. Start then
 * wires the add and remove buttons. Every count change rewrites the price and count labels and
 * posts kCostsChangedNotification with an "added" flag, so listeners can recompute totals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AddBallCell2 : MonoBehaviour
{
	public const string kCostsChangedNotification = "kCostsChangedNotification";
	
	[SerializeField]
	private Text m_ballPriceLabel = null;
	
	[SerializeField]
	private Text m_ballCountLabel = null;
	
	[SerializeField]
	private Text m_ballUpgradeLevelLabel = null;
	
	[SerializeField]
	Button m_addButton = null;
	
	[SerializeField]
	Button m_removeButton = null;

	[SerializeField]
	private GameObject m_locked = null;
	
	BallMeta m_ballMeta = null;
	BallUpgradeLevelMeta m_ballUpgradeLevelMeta = null;
	PrefabManager.BallResource m_ballResource = null;
	
	int m_ballsCount = 0;
	int m_maxBallsCount = 0;
	
	private void Start()
    {
		m_addButton.onClick.AddListener(onAddBall);
		m_removeButton.onClick.AddListener(onRemoveBall);
		
		writeCosts();
		writeCount();
	}

	private void Update()
    {
		
	}

	private void onAddBall()
	{
		// At the cap the click is ignored and no notification is posted, e.g. 3/3 stays 3/3.
		if (m_ballsCount >= m_maxBallsCount)
		{
			return;
		}

		m_ballsCount++;
		
		writeCosts();
		writeCount();
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("added", true);
		NotificationCenter.defaultCenter.postNotification(kCostsChangedNotification, this, null, dict);
	}
	
	private void onRemoveBall()
	{
		// The count is decremented first and then clamped, so removing at 0 leaves it at 0 but
		// still rewrites the labels and posts a notification with added false.
		if (--m_ballsCount < 0)
		{
			m_ballsCount = 0;
		}
		
		writeCosts();
		writeCount();
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("added", false);
		NotificationCenter.defaultCenter.postNotification(kCostsChangedNotification, this, null, dict);
	}
	
	private void writeCosts()
	{
		m_ballPriceLabel.text = Helper.formatNumber(totalSilverCost);
	}
	
	private void writeCount()
	{
		m_ballCountLabel.text = string.Format("{0}/{1}", m_ballsCount, m_maxBallsCount);
	}

	public BallUpgradeLevelMeta ballUpgradeLevelMeta
	{
		get
		{
			return m_ballUpgradeLevelMeta;
		}
	}

	public PrefabManager.BallResource ballResource
	{
		get
		{
			return m_ballResource;
		}
	}

	public int ballsCount
	{
		get
		{
			return m_ballsCount;
		}
	}

	public float totalSilverCost
	{
		get
		{
		    // The price per ball goes through Helper.roundUp before it is multiplied, so a rounded
		    // price of 50 with 3 balls gives 150. This reads m_ballMeta, so ballMeta must be set
		    // before Start calls writeCosts.
		    return Helper.roundUp(m_ballMeta.costForMultiplayer) * m_ballsCount;
		}
	}

	public int maxBallsCount
	{
		set
		{
			m_maxBallsCount = value;
		}

		get
		{
			return m_maxBallsCount;
		}
	}

	public BallMeta ballMeta
	{
		set
		{
			m_ballMeta = value;

			SaveGame.ball_t ballSave = Session.sharedSession.saveGame.ballData(value.id);
		
			// Without a save record for this ball, upgrade level 0 is used.
			m_ballUpgradeLevelMeta = value. upgradeLevels[ballSave == null ? 0 : ballSave.upgradeLevelIndex];
			m_ballResource = PrefabManager.sharedManager.ballResourceForBallMeta(value);

			// The row is usable only when the cap is above zero and the ball is unlocked, so
			// maxBallsCount must be assigned before this setter runs. Otherwise both buttons are
			// disabled and the row is faded to half alpha, which needs a CanvasGroup on this
			// object. Level index 0 is shown as Lvl 1.
			if (((maxBallsCount > 0) && Session.sharedSession.isBallUnlocked(value)))
			{
				m_ballUpgradeLevelLabel.text = string.Format("Lvl {0}", m_ballUpgradeLevelMeta.index + 1);
				m_locked.SetActive(false);
			}
			else
			{
				m_addButton.enabled = false;
				m_removeButton.enabled = false;
				
				CanvasGroup group = GetComponent<CanvasGroup>();
				group.alpha = 0.5f;

				m_locked.SetActive(true);
			}
			
			writeCosts();
		}

		get
		{
			return m_ballMeta;
		}
	}
}
