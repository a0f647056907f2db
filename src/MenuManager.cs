/*
 * Switches between named UI menus by fading and scaling their canvas groups with DOTween. Only the
 * instance with main set registers as the static Instance, and it opens "main" on Start.
 * RequestMenu leaves an already open menu untouched, while RequestMenuForced replays the open
 * animation. Closing hides a menu's input at once, while its fade out finishes afterwards.
 */
using DG.Tweening;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuManager : MonoBehaviour
{
	public static MenuManager Instance;

	[SerializeField] bool main;
	[SerializeField] Menu[] menues;

	void Awake()
	{
		if (main)
		{
			Instance = this;
		}
	}

	void Start()
	{
		RequestMenu("main");
	}

	public void RequestMenu(string menuName)
	{
		foreach(Menu m in menues)
		{
			// Other menus close, so after this call at most one menu from the array is open,
			// unless names repeat.
			if(m.name == menuName)
			{
				if(!m.open)
				{
					m.canvasGroup.transform.localScale = Vector3.one * 0.8f;
					// SetUpdate(true) makes the tweens run independently of Time.timeScale, so
					// menus still animate while the game is paused.
					m.canvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
					m.canvasGroup.transform.DOScale(1, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
					m.canvasGroup.interactable = true;
					m.canvasGroup.blocksRaycasts = true;
					m.open = true;
				}
			}
			else if(m.open)
			{
				m.canvasGroup.DOFade(0, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
				m.canvasGroup.transform.DOScale(0.8f, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
				m.canvasGroup.interactable = false;
				m.canvasGroup.blocksRaycasts = false;
				m.open = false;
			}
		}
	}

	public void RequestMenuForced(string menuName)
	{
		foreach(Menu m in menues)
		{
			if(m.name == menuName)
			{
				m.canvasGroup.transform.localScale = Vector3.one * 0.8f;
				// Starting from alpha 0 makes the animation replay even when the menu is already
				// visible.
				m.canvasGroup.alpha = 0;
				m.canvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
				m.canvasGroup.transform.DOScale(1, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
				m.canvasGroup.interactable = true;
				m.canvasGroup.blocksRaycasts = true;
				m.open = true;
			}
			else if(m.open)
			{
				// Other menus are closed through Fluff.DisableCanvasGroup instead of a fade.
				Fluff.DisableCanvasGroup(m.canvasGroup);
				m.open = false;
			}
		}
	}

	public void ClearOpenMenues()
	{
		for (int i = 0; i < menues.Length; i++)
		{
			Fluff.DisableCanvasGroup(menues[i].canvasGroup);
			menues[i].open = false;
		}
	}
}

[System.Serializable]
public class Menu
{
	/// <summary>
	/// Matched exactly against the string passed to RequestMenu.
	/// </summary>
	public string name;
	public CanvasGroup canvasGroup;
	[HideInInspector] public bool open;
}
