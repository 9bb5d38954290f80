/*
 * Forces UI layout to recalculate immediately at startup or on demand, walking each active child
 * before its parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentFitterRefresh : MonoBehaviour
{
	private void Awake()
	{
		RefreshContentFitters();
	}

	public void RefreshContentFitters()
	{
		RectTransform rectTransform = (RectTransform) transform;
		RefreshContentFitter( rectTransform );
	}

	private void RefreshContentFitter( RectTransform transform )
	{
		// Inactive objects and everything below them are skipped.
		if( transform == null || !transform.gameObject.activeSelf )
			return;

		// Children go first, since a parent's layout groups and fitters depend on their children's
		// final sizes.
		foreach( RectTransform child in transform )
			RefreshContentFitter( child );

		LayoutGroup componentInGroup = transform.GetComponent<LayoutGroup>();
		ContentSizeFitter componentInSize = transform.GetComponent<ContentSizeFitter>();
		
		if( componentInGroup != null )
		{
			componentInGroup.SetLayoutHorizontal();
			componentInGroup.SetLayoutVertical();
		}

		// A size fitter needs a full rebuild of this transform, not only the group's layout calls.
		if( componentInSize != null )
			LayoutRebuilder.ForceRebuildLayoutImmediate( transform );
	}
}
