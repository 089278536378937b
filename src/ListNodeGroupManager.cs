/*
 * Drives the scrolling list of note rows with NGUI's UIWrapContent, UIScrollView, UICenterOnChild
 * and SpringPanel. Lines come from MidiGengerator; the current row and octave come from
 * ComposerManager. A fixed pool of row objects is recycled by the wrap content. Its index range
 * runs from 1 - Count up to 0, so each realIndex maps to a line through its absolute value. When
 * the scroll moves, the centred row is written back as the current row. The refresh methods spring
 * the panel to an offset of (curRowIdx - 1) item sizes from its starting position.
 */
using System;
using System.Collections.Generic;
using Evvezo.Utils;
using UnityEngine;

public class ListNodeGroupManager : MonoBehaviour
{
	[SerializeField]
	NodeGroupManager prefabNodeGroup;
	[SerializeField]
	GameObject noteContainer;

	[SerializeField]
	UIGrid uiGrid;
	[SerializeField]
	UIScrollView uiScrollView;
	[SerializeField]
	UICenterOnChild uiCenterOnChild;
	[SerializeField]
	UIWrapContent uiWrapContent;

	/// <summary>
	/// This pool can hold fewer objects than there are lines. The wrap content reuses these objects
	/// as the list scrolls.
	/// </summary>
	[SerializeField]
	List<NodeGroupManager> listNoteRow;
	/// <summary>
	/// Set by ComposerManager.SetAndRefreshListNoteGroupDelay and cleared in Update after one full
	/// refresh.
	/// </summary>
	public bool needSetAndRefreshAllRows;
	/// <summary>
	/// A local vector position. Local being relative to the transform's parent.
	/// </summary>
	Vector3 startingScrollPositions;

	void Start ()
	{
		startingScrollPositions = uiScrollView.panel.cachedTransform.localPosition;
		// OnEnable runs before Start and has already added these handlers. Removing first leaves
		// exactly one subscription.
		uiScrollView.onMomentumMove -= UpdateCurRowIdx;
		uiScrollView.onMomentumMove += UpdateCurRowIdx;

		uiWrapContent.onInitializeItem -= OnGroupNodeNeedInitialized;
		uiWrapContent.onInitializeItem += OnGroupNodeNeedInitialized;
	}

	void Update ()
	{
		if (needSetAndRefreshAllRows) {
			SetAndRefreshAllRows (true);
			needSetAndRefreshAllRows = false;
		}		
	}

	void OnEnable(){
		// Handlers removed in OnDisable come back each time the list is enabled again.
		uiScrollView.onMomentumMove += UpdateCurRowIdx;
		uiWrapContent.onInitializeItem += OnGroupNodeNeedInitialized;
	}

	void OnDisable(){
		uiScrollView.onMomentumMove -= UpdateCurRowIdx;
		uiWrapContent.onInitializeItem -= OnGroupNodeNeedInitialized;
	}

	NodeGroupManager GenerateEmptyUINoteRow (int idx)
	{
		NodeGroupManager noteGroup = Instantiate (prefabNodeGroup);
		noteGroup.SetupEmptyRow (idx);
		noteGroup.transform.SetParent (noteContainer.transform);
		noteGroup.transform.localPosition = Vector3.zero;
		noteGroup.transform.localScale = Vector3.one;		

		return noteGroup;
	}

	/// <summary>
	/// Row numbers here are 1-based, and UpdateCurRowIdx stores rowIdx + 1. A current row past
	/// Count is clamped to Count, and the add row catches up through the delayed path.
	/// </summary>
	public void SetAndRefreshAllRows (bool isUpdateAll)
	{
		if (SingletonMono<MidiGengerator>.Instance.listLineNotes == null) {
			return;
		}

		if (SingletonMono<ComposerManager>.Instance.curRowIdx > SingletonMono<MidiGengerator>.Instance.listLineNotes.Count) {
			SingletonMono<ComposerManager>.Instance.SetCurRowIdx (SingletonMono<MidiGengerator>.Instance.listLineNotes.Count, false);
		}

		uiWrapContent.maxIndex = 0;
		uiWrapContent.minIndex = 1 - SingletonMono<MidiGengerator>.Instance.listLineNotes.Count;

		int i = 0;
		// Activates min(line count, pool size) rows. Their notes are redrawn only when isUpdateAll
		// is true.
		for (i = 0; i < Mathf.Min (SingletonMono<MidiGengerator>.Instance.listLineNotes.Count, listNoteRow.Count); i++) {
			listNoteRow [i].gameObject.SetActive (true);

			if (isUpdateAll) {
				listNoteRow [i].RefreshAllNotes (SingletonMono<ComposerManager>.Instance.curOctaveIdx);
			}
		}

		// Hides spare pool rows. For example, with 12 pooled rows and 5 lines, rows 5..11 are
		// deactivated.
		if (i < listNoteRow.Count) {
			for (int j = i; j < listNoteRow.Count; j++) {
				listNoteRow [j].gameObject.SetActive (false);
			}
		}

		// Grid and wrap children are laid out again only when there are 10 lines or fewer.
		if (SingletonMono<MidiGengerator>.Instance.listLineNotes.Count <= 10) {
			uiGrid.Reposition ();
			uiWrapContent.ResetChildrenPositions ();
		}

		// The target y is start + (curRowIdx - 1) * itemSize, with spring strength 50. For
		// example, row 3 with itemSize 80 gives 160, and row 1 gives the start position itself.
		SpringPanel.Begin (
			uiScrollView.panel.cachedGameObject, 
			startingScrollPositions + new Vector3 (0, (SingletonMono<ComposerManager>.Instance.curRowIdx - 1) * uiWrapContent.itemSize, 0),
			50f);
	}

	public void ResetChildrenPositions(){
		uiGrid.Reposition ();
		uiWrapContent.ResetChildrenPositions ();
	}

	public void RefreshAllRows ()
	{
		// Redraws only rows that are active and enabled. It does nothing when there is no line
		// list or the current row is past its end.
		if (SingletonMono<MidiGengerator>.Instance.listLineNotes == null || 
			SingletonMono<ComposerManager>.Instance.curRowIdx > SingletonMono<MidiGengerator>.Instance.listLineNotes.Count) {
			return;
		}

		for (int i = 0; i < listNoteRow.Count; i++) {
			if (listNoteRow [i].isActiveAndEnabled) {
				listNoteRow [i].RefreshAllNotes (SingletonMono<ComposerManager>.Instance.curOctaveIdx);
			}
		}
	}

	/// <summary>
	/// Moves the scroll to the current row without redrawing rows. OnUpdatePlaySound calls this on
	/// each playback step.
	/// </summary>
	public void RefreshAllRowForSrolling(){
		if (SingletonMono<MidiGengerator>.Instance.listLineNotes == null || 
			SingletonMono<ComposerManager>.Instance.curRowIdx > SingletonMono<MidiGengerator>.Instance.listLineNotes.Count) {
			return;
		}

		SpringPanel.Begin (
			uiScrollView.panel.cachedGameObject, 
			startingScrollPositions + new Vector3 (0, (SingletonMono<ComposerManager>.Instance.curRowIdx - 1) * uiWrapContent.itemSize, 0),
			50f);
	}

	void UpdateCurRowIdx(){
		NodeGroupManager centeredObj = null;
		if (uiCenterOnChild.centeredObject) {
			centeredObj = uiCenterOnChild.centeredObject.GetComponent<NodeGroupManager> ();		
		}

		if (centeredObj != null) {
			// The centred row is stored as rowIdx + 1 with the default isChangeAddRowIdx, so the
			// add row moves with it.
			SingletonMono<ComposerManager>.Instance.SetCurRowIdx (centeredObj.rowIdx + 1);
		}
	}

	void OnGroupNodeNeedInitialized(GameObject gameObj, int wrapIndex, int realIndex){
		NodeGroupManager nodeGroup = gameObj.GetComponent<NodeGroupManager>();
		// realIndex is 0 or negative because maxIndex is 0, so its absolute value is the line
		// number. Indices at or beyond Count leave the item unchanged.
		int curIdx = Mathf.Abs (realIndex);

		if (SingletonMono<MidiGengerator>.Instance.listLineNotes != null && 
			SingletonMono<MidiGengerator>.Instance.listLineNotes.Count > 0 && 
			curIdx < SingletonMono<MidiGengerator>.Instance.listLineNotes.Count) {
			nodeGroup.gameObject.SetActive (true);
			nodeGroup.RefreshAllNotes (SingletonMono<ComposerManager>.Instance.curOctaveIdx, curIdx);
		} 
	}
}
