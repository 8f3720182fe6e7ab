/*
 * Animates a Shapes-drawn window open and closed in two stages with DOTween, toggles its content
 * objects, and flattens a header corner when a scenario has many sections. Opening grows the
 * border height and then the body width, ending in SetOpen. Closing hides the contents, shrinks
 * the body width to zero and then the border height, ending in SetClosed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Shapes;
using DG.Tweening;
using CyreNor;

using Sirenix.OdinInspector;

[ExecuteInEditMode]
public class ScrambleWindowManager : MonoBehaviour
{
	public bool updateInEditor;
	
	public RectTransform BaseRect;
	
	[Header("Shapes")]
	public Rectangle Header;
	public Rectangle Border;
	public Rectangle Body;

	[Header("Animation")]
	public float windowAnimDuration;


	[Header("Events")]
	public UnityEvent OnFinishedOpening;

	[Space]
	public List<GameObject> WindowContents;
	

	private float closedBorderHeight;
	private float openBorderHeight;
	private float openBodyWidth;
	private float openBodyHeight;
	private bool isClosed;

	private Vector4 originalCorners;

	public bool IsClosed { get { return isClosed; } }

	void Start()
	{
		// Because this subscribes to a static event, OnDestroy must unsubscribe, or the event
		// would keep calling a destroyed window.
		MenuScrambledSquadronsManager.OnScenarioDefinitionChanged += CheckTabCount;
	}


	void OnDestroy()
	{
		MenuScrambledSquadronsManager.OnScenarioDefinitionChanged -= CheckTabCount;
	}

	/// <summary>
	/// With ExecuteInEditMode this also runs in the editor, but only when updateInEditor is set and
	/// a base rect is assigned.
	/// </summary>
	void Update()
	{
		if(!updateInEditor)
			return;

		if(!BaseRect)
			return;

		SetDimensions();
	}

	void SetDimensions()
	{

	}

	void OnEnable()
	{
		
	}

	/// <summary>
	/// isClosed changes only when an animation finishes, so a click during an animation picks its
	/// branch from the previous state.
	/// </summary>
	public void OnClick()
	{
		if (isClosed)
			OpenFromClosed();
		else
			CloseFromOpen();
	}

	public void CloseFromOpen()
	{
		if (WindowContents.Count > 0)
		{
			HideWindowContents();
		}

		CloseBody();
	}

	public void OpenFromClosed()
	{
		if (Body != null)
			Body.Height = openBodyHeight;
		
		OpenBorder();
	}

	void ShowWindowContents()
	{
		foreach (GameObject content in WindowContents)
		{
			content.SetActive(true);
		}
	}

	void HideWindowContents()
	{
		foreach (GameObject content in WindowContents)
		{
			content.SetActive(false);
		}
	}

	void OpenBorder()
	{
		DOTween.To(() => Border.Height, x => Border.Height = x, openBorderHeight, windowAnimDuration).OnComplete(() => OpenBody(openBodyWidth, windowAnimDuration));
	}

	void CloseBorder()
	{
		DOTween.To(() => Border.Height, x => Border.Height = x, closedBorderHeight, windowAnimDuration).OnComplete(SetClosed);
	}

	public void OpenBody(float widthValue, float duration)
	{
		DOTween.To(() => Body.Width, x => Body.Width = x, widthValue, duration).OnComplete(SetOpen);
	}

	public void CloseBody()
	{
		DOTween.To(() => Body.Width, x => Body.Width = x, 0, windowAnimDuration).OnComplete(CloseBorder);
	}

	public void SetOpen()
	{
		if (WindowContents.Count > 0)
		{
			ShowWindowContents();
		}

		isClosed = false;
		OnFinishedOpening?.Invoke();
	}

	/// <summary>
	/// isClosed is set back to true here, so the next OnClick takes the open branch.
	/// </summary>
	public void SetClosed()
	{
		if (WindowContents.Count > 0)
		{
			HideWindowContents();
		}

		isClosed = true;
	}

	public void CheckTabCount(ScenarioDefinition newDefinition)
	{
		Vector4 newCorners = Header.CornerRadii;

		// Six or more sections zero the header's z corner radius; fewer sections restore the
		// stored corners.
		if (newDefinition.Sections.Count >= 6)
		{
			newCorners.z = 0f;
			Header.CornerRadii = newCorners;
		}
		else
		{
			Header.CornerRadii = originalCorners;
		}
	}
}
