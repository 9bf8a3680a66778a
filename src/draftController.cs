/*
 * Runs the draft view. On Start it points the draft close button at Close and creates three draft
 * items under draftUI, stacked 240 units apart, each given its index as draftID. Closing starts
 * the selection controller's carpet roll-in and waits 0.6 s. It then swaps DraftUI for BrowseUI
 * and the draft close button for the selection close button, and rolls the carpet back out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class draftController : MonoBehaviour {

	public GameObject closeBtnSelection;
	public GameObject closeBtnDraft;
	public GameObject builderButton;
	public GameObject draftUI;
	/// <summary>
	/// This is a separate field from draftUI: DraftUI is the object hidden on close, while draftUI
	/// is the parent of the created items.
	/// </summary>
	public GameObject DraftUI;
	public GameObject BrowseUI;

	void Start () {
		closeBtnDraft.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		closeBtnDraft.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

		CreateDraftUI();
	}

	void CreateDraftUI(){
		int y = 0;
		for(int i = 0; i < 3; i++){
			GameObject tempDraftItem = Instantiate(Resources.Load("draftItem")) as GameObject;
			tempDraftItem.transform.parent = draftUI.transform;
			tempDraftItem.transform.localPosition = new Vector3(0,y,0);
			tempDraftItem.GetComponent<draftItemController>().draftID = i;
			// draftID is set before Setup is called on the item.
			tempDraftItem.GetComponent<draftItemController>().Setup();
			y-=240;
		}
	}

	private void Close(){
		StartCoroutine(CoClose());
	}

	private IEnumerator CoClose(){

		//roll out draft decks
		DungeonSelectionController selectionController = GameObject.Find("DungeonSelectionController").GetComponent<DungeonSelectionController>();
		StartCoroutine(selectionController.CoRollInCarpet());
		yield return new WaitForSeconds(0.6f);

		DraftUI.SetActive(false);
		BrowseUI.SetActive(true);
		closeBtnDraft.SetActive(false);
		closeBtnSelection.SetActive(true);
		
		StartCoroutine(selectionController.CoRollOutCarpet());

	}

}
