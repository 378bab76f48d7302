/*
 * Adds a spinner to UIButton that is shown and turned clockwise at 180 degrees per second while
 * calls to showSpinner(true) outnumber calls to showSpinner(false).
 */
using UnityEngine;

public class UIButtonLoading : UIButton 
{
	int m_spinnerShowCount = 0;

	[SerializeField]
	GameObject m_spinner;

	protected override void init()
	{
		base.init();

		m_spinner.SetActive(false);
	}

	protected override void update()
	{
		base.update();

		if (m_spinnerShowCount > 0)
		{
			m_spinner.SetActive(true);
			m_spinner.transform.localEulerAngles -= new Vector3(0, 0, TimeManager.deltaTime * 180);
		}
		else
		{
			m_spinner.SetActive(false);
		}
	}

	public void showSpinner(bool flag)
	{
		// Counted so that requests stack: true, true, false leaves 1 and the spinner stays
		// visible; the count never drops below 0.
		m_spinnerShowCount += (flag ? 1 : -1);

		if (m_spinnerShowCount < 0)
		{
			m_spinnerShowCount = 0;
		}
	}
}
