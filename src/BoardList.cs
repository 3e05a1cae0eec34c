/*
 * Builds the scrollable list of boards for the chosen board group, filtered by the All, Finished
 * or Unfinished tab and optionally sorted by stars. Rows are spawned from the "PoolMain" pool,
 * filled in by CreateItem and despawned by ClearSpawnedItems on every rebuild. CurrentBoardData
 * and LastScrollbarIndex are shared between ShowList, MarkSelectedBoard and the selection methods,
 * and together they decide which row is highlighted and where the list scrolls. Selecting a board
 * goes through SelectedBoard, which may ask for confirmation first, before LoadBoard creates the
 * board and closes the panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PathologicalGames;

public class BoardList : NorvitiaPanel
{
	// Bakgrunn farget når boarditem ikke er valgt, med opacity (alpha)
	public static Color ITEM_UNSELECTED_1 = new Color(1f, 1f, 1f, 0.05f);
	// Bakgrunn farget når boarditem ikke er valgt, uten opacity (alpha)
	public static Color ITEM_UNSELECTED_2 = new Color(1f, 1f, 1f, 0f);
	// Bakgrunn farget når boarditem er valgt
	// Rød: 0xBA1C2A
	public static Color ITEM_SELECTED = new Color(0xBA / 255f, 0x1C / 255f, 0x2A / 255f, 1f);
	// Bakgrunn farget når boarditem er Daily Excusive
	// Grønn: 0x20 5B 6F
	public static Color ITEM_DAILY = new Color(0x20 / 255f, 0x5B / 255f, 0x6F / 255f, 1f);
	// Bakgrunn farget når boarditem er Promo item
	// Grønn: 0x20 5B 6F
	public static Color ITEM_PROMO = new Color(0x20 / 255f, 0x5B / 255f, 0x6F / 255f, 1f);
	
	/// <summary>
	/// Row height in list units, used both as the vertical step between rows and as the unit for
	/// scroll offsets.
	/// </summary>
	public const float ITEM_HEIGHT = 50f;
	
	/// <summary>
	/// Subtracted from the camera's screen height to get the visible length of the scrollable area.
	/// </summary>
	public const float LIST_OFFSET = 40f;

	public tk2dSlicedSprite SpriteBackground;
	
	public tk2dBaseSprite SpriteButtonListAll;
	public tk2dBaseSprite SpriteButtonListFinished;
	public tk2dBaseSprite SpriteButtonListUnfinished;
	
	public tk2dBaseSprite SpriteSelectedButtonListAll;
	public tk2dBaseSprite SpriteSelectedButtonListFinished;
	public tk2dBaseSprite SpriteSelectedButtonListUnfinished;
	
	public tk2dUIScrollbar Scrollbar;
	public Transform PrefabBoardItem;
	
	public Transform TransformListParent;
	
	public tk2dUIScrollableArea ScrollableArea;
	
	public BoardData CurrentBoardData;
	public BoardData MessageBoxBoardData = null;
	public bool MessageBoxIsDaily = false;
	public bool MessageBoxCompletedDaily = false;
	
	public BoardGroupItem boardGroupItem = null;

	/// <summary>
	/// Index of the selected row within ListCurrentBoardData, used to place the scroll position; it
	/// is reset to 0 whenever the group or the filter tab changes.
	/// </summary>
	public int LastScrollbarIndex = 0;

	public Board.LIST_TYPE ListType = Board.LIST_TYPE.ALL;
	/// <summary>
	/// Boards shown under the current filter, in display order; row i of the list belongs to entry
	/// i.
	/// </summary>
	public List<BoardData> ListCurrentBoardData = new List<BoardData>();
	
	/// <summary>
	/// Only rows spawned with addSpawnList true are tracked here, and only these are returned to
	/// the pool by ClearSpawnedItems.
	/// </summary>
	private List<BoardItem> ListSpawnedItems = new List<BoardItem>();
	
	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightBoards;
	}
	
	public override PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}
	
	public override bool HasAds()
	{
		return false;
	}
	
	public override void OnShow()
	{
		tk2dUIScrollableArea.ActiveSwipeList = null;
		ShowList(ListType);
	}
	
	/// <summary>
	/// The background is reset and hidden before each row goes back to the pool, so a reused row
	/// does not keep the selected or daily color.
	/// </summary>
	public void ClearSpawnedItems()
	{
		SpawnPool poolMain = PoolManager.Pools["PoolMain"];
		for (int i = 0; i < ListSpawnedItems.Count; i++)
		{
			BoardItem bi = ListSpawnedItems[i];
			
			bi.SpriteBackground.color = ITEM_UNSELECTED_1;
			bi.SpriteBackground.gameObject.SetActive(false);
			poolMain.Despawn(bi.trans);
		}
		
		ListSpawnedItems.Clear();
	}
	
	/// <summary>
	/// Rebuilds the whole list: shows the tab buttons so the current tab is drawn as selected,
	/// despawns old rows, refilters and resizes the scroll area, then highlights the current board.
	/// </summary>
	public void ShowList(Board.LIST_TYPE theListType)
	{
		ListType = theListType;
		ScrollableArea.StopScrolling();

		SpriteButtonListAll.gameObject.SetActive(false);
		SpriteButtonListFinished.gameObject.SetActive(false);
		SpriteButtonListUnfinished.gameObject.SetActive(false);
		
		SpriteSelectedButtonListAll.gameObject.SetActive(false);
		SpriteSelectedButtonListFinished.gameObject.SetActive(false);
		SpriteSelectedButtonListUnfinished.gameObject.SetActive(false);
		
		if (ListType == Board.LIST_TYPE.ALL)
		{
			SpriteSelectedButtonListAll.gameObject.SetActive(true);
			SpriteButtonListFinished.gameObject.SetActive(true);
			SpriteButtonListUnfinished.gameObject.SetActive(true);
		}
		else if (ListType == Board.LIST_TYPE.FINISHED)
		{
			SpriteSelectedButtonListFinished.gameObject.SetActive(true);
			SpriteButtonListAll.gameObject.SetActive(true);
			SpriteButtonListUnfinished.gameObject.SetActive(true);
		}
		else if (ListType == Board.LIST_TYPE.UNFINISHED)
		{
			SpriteSelectedButtonListUnfinished.gameObject.SetActive(true);
			SpriteButtonListAll.gameObject.SetActive(true);
			SpriteButtonListFinished.gameObject.SetActive(true);
		}

		ClearSpawnedItems();
		ListCurrentBoardData.Clear();


		// FromBoard is one-based and ToBoard is inclusive, so a group with FromBoard 1 and ToBoard
		// 20 reads indices 0 to 19 of the full board list, which is 20 boards.
		for (int j = boardGroupItem.FromBoard - 1; j < boardGroupItem.ToBoard; j++)
		{
			BoardData boardData = SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems[j];
			
			if (ListType == Board.LIST_TYPE.ALL)
			{
				ListCurrentBoardData.Add(boardData);
			}
			else if (ListType == Board.LIST_TYPE.FINISHED)
			{
				if (boardData.Completed)
				{
					ListCurrentBoardData.Add(boardData);
				}
			}
			else if (ListType == Board.LIST_TYPE.UNFINISHED)
			{
				if (!boardData.Completed)
				{
					ListCurrentBoardData.Add(boardData);
				}
			}
		}
		
		// Sorts ascending by completed stars, with ties ordered by board number, so boards with
		// the fewest stars come first.
		if (Globals.options.SortOnStars) {
			ListCurrentBoardData.Sort((BoardData a, BoardData b) => {
				int starsComparision = a.GetNumCompletedStars().CompareTo(b.GetNumCompletedStars());
				if (starsComparision == 0)
					return a.BoardNumber.CompareTo(b.BoardNumber);
				return starsComparision;
			});
		}

		// Rows are stacked downward: row 0 at y 0, row 1 at -50, row 2 at -100.
		float currentY = 0f;
		for (int i = 0; i < ListCurrentBoardData.Count; i++)
		{
			CreateItem(ListCurrentBoardData[i], boardGroupItem.AdjustNumber, i, currentY, true, true, TransformListParent);
			
			currentY -= BoardList.ITEM_HEIGHT;
		}
		
		// For 12 rows the content length is 50 * 12 + 10 = 610.
		ScrollableArea.ContentLength = BoardList.ITEM_HEIGHT * ListCurrentBoardData.Count + 10f;
		ScrollableArea.VisibleAreaLength = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height - LIST_OFFSET;
		
		// Scrolls so the remembered row sits two rows below the top; index 5 gives 50 * 3 = 150,
		// while indices 0 and 1 give 0.
		ScrollableArea.contentContainer.transform.SetY(BoardList.ITEM_HEIGHT * (LastScrollbarIndex <= 1 ? 0 : LastScrollbarIndex - 2));
		ScrollableArea.UpdateScrollbarPosition();

		// The wheel step is 25 units as a fraction of the content, about 0.041 for a content
		// length of 610.
		Scrollbar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 25f / ScrollableArea.ContentLength;
		
		MarkSelectedBoard();
	}



	/// <summary>
	/// Fills one row for a board and links the two both ways through current.BoardItem and
	/// BoardItem.BoardData. A row passed in as bi is reused instead of spawned from the pool. With
	/// addSpawnList false, the caller owns the row and ClearSpawnedItems will not despawn it.
	/// </summary>
	public BoardItem CreateItem(BoardData current, int adjustNumber, int i, float y, bool addSpawnList, bool setSprite, Transform parent, BoardItem bi = null)
	{
		tk2dFontData fontNormal = SceneMain.Instance.FontNormal;
		tk2dFontData fontNormal26 = SceneMain.Instance.FontNormal26;

		SpawnPool poolMain = PoolManager.Pools["PoolMain"];

		Transform transBoardItem = null;
		if (bi != null)
		{
			transBoardItem = bi.trans;
			current.BoardItem = bi;
		}
		else
		{
			transBoardItem = poolMain.Spawn(PrefabBoardItem);
			current.BoardItem = transBoardItem.GetComponent<BoardItem>();
		}
		
		current.BoardItem.BoardData = current;
		
		if (addSpawnList)
		{
			ListSpawnedItems.Add(current.BoardItem);
		}
		
		current.BoardItem.trans.parent = parent;
		
		// The index is zero-padded to three digits, so i = 7 gives "Item-007".
		current.BoardItem.trans.name = "Item-" + i.ToString().PadLeft(3, '0');

		
		current.BoardItem.trans.localPosition = new Vector3(0f, y, 0f);
				
		current.BoardItem.trans.gameObject.SetActive(true);
		
		current.BoardItem.SpriteBackground.color = BoardList.ITEM_UNSELECTED_1;
		current.BoardItem.SpriteBackground.gameObject.SetActive(true);
		
		if (setSprite)
		{
			// The sprite name is the board file path with its folder prefix removed and any
			// remaining slashes turned into dashes.
			current.BoardItem.SpriteBoard.SetSprite(SceneMain.Instance.SpriteCollectionBoards,
			                                        current.BoardFile.
			                                        Replace("standard/", "").
			                                        Replace("premium/", "").
			                                        Replace("premium2/", "").
			                                        Replace("premium3/", "").
			                                        Replace("pack1/", "").
			                                        Replace("pack2/", "").
			                                        Replace("daily/", "").
			                                        Replace("rate/", "").
			                                        Replace("new/", "").
                                            Replace("secret/", "").
			                                        Replace("/", "-"));
			
		}
		
		// Rows are shown at half scale; the upsell row sets the scale back to 1, so this check
		// halves it again when a pooled row is reused.
		if (current.BoardItem.SpriteBoard.scale == Vector3.one)
		{
			current.BoardItem.SpriteBoard.scale = new Vector3(0.5f, 0.5f, 0.5f);
		}
		
		// A pooled row may still use the larger font from an earlier daily or upsell use, so the
		// normal font is restored first.
		if (current.BoardItem.TextBoardNumber.font != fontNormal)
		{
			current.BoardItem.TextBoardNumber.font = fontNormal;
		}
		
		if (current.IsDailyExclusive)
		{
			current.BoardItem.SpriteBackground.color = BoardList.ITEM_DAILY;
			current.BoardItem.SpriteBackground.gameObject.SetActive(true);
			
			current.BoardItem.TextBoardNumber.text = Globals.textManager.GetText(current.Completed ? "DAILY EXCLUSIVE NEWLINE" : "DAILY EXCLUSIVE");
			current.BoardItem.TextBoardNumber.font = fontNormal26;
		}
		else
		{
			current.BoardItem.TextBoardNumber.text = (current.BoardNumber - adjustNumber).ToString();
		}
		
		if (current.BoardFile == BoardGroupList.BOARD_UPSELL)
		{
			current.BoardItem.SpriteBackground.color = ITEM_PROMO;
			current.BoardItem.SpriteBackground.gameObject.SetActive(true);
			
			current.BoardItem.SpriteBoard.scale = new Vector3(1f, 1f, 1f);
			
			current.BoardItem.TextBoardNumber.font = fontNormal26;
			
			string text = Globals.textManager.GetText("BOARD UPSELL");
			int numberOfBoards = 0;
			// When the upgrade behaviour reports true here, only the text before the first CRLF
			// line break is kept.
			if (SceneMain.Instance.TheUpgradeBehaviour.KjoptAllePakker()) {
				string[] rows = text.Split(new string[]{"\r\n"}, StringSplitOptions.None);
				if (rows.Length >= 1) {
					text = rows[0];
				}
			}
			// The <NUM> count adds the size of every board pack whose option flag is off or has
			// been revoked.
			if (!Globals.options.KulKar || Globals.options.RevokedKulKar) {
				numberOfBoards += SceneMain.Instance.TheBoardGroupList.GetBoardPack1Num();
			}
			if (!Globals.options.KulKar2 || Globals.options.RevokedKulKar2) {
				numberOfBoards += SceneMain.Instance.TheBoardGroupList.GetBoardPack2Num();
			}
			if (!Globals.options.KulKar3 || Globals.options.RevokedKulKar3) {
				numberOfBoards += SceneMain.Instance.TheBoardGroupList.GetBoardPack3Num();
			}
			current.BoardItem.TextBoardNumber.text = text.Replace("<NUM>", ""+numberOfBoards);
		}
		
		if (current.IsNew && !current.Completed)
		{
			current.BoardItem.TextBoardNumber.text += " ^cFF0F" + Globals.textManager.GetText("NEW BOARD");
		}
		
		// maxChars is set to the text length before Commit so that the whole string gets room in
		// the text mesh.
		current.BoardItem.TextBoardNumber.maxChars = current.BoardItem.TextBoardNumber.text.Length;
		current.BoardItem.TextBoardNumber.Commit();
		
		if (current.Completed)
		{
			// Best time is shown as minutes and seconds; a CompletedTime of 125 gives 02:05.
			current.BoardItem.TextBestTime.text = string.Format("{0:00}:{1:00}", current.CompletedTime / 60, current.CompletedTime % 60);
			current.BoardItem.TextBestTime.maxChars = current.BoardItem.TextBestTime.text.Length;
			current.BoardItem.TextBestTime.Commit();
			
			current.BoardItem.SpriteClock.gameObject.SetActive(true);
			
			// One digit per star flag, so stars [true, false, true] gives "stars-101".
			string spriteName = string.Format("stars-{0}{1}{2}",
			                                    current.CompletedStars[0] ? 1 : 0,
			                                    current.CompletedStars[1] ? 1 : 0,
			                                    current.CompletedStars[2] ? 1 : 0
			                                  );
			
			// A completed board with no stars hides the star sprite, while an unfinished board
			// shows stars-000.
			if (spriteName != "stars-000")
			{
				current.BoardItem.SpriteStar.SetSprite(spriteName);
				current.BoardItem.SpriteStar.gameObject.SetActive(true);
			}
			else
			{
				current.BoardItem.SpriteStar.gameObject.SetActive(false);
			}
		}
		else
		{
			current.BoardItem.TextBestTime.text = "";
			current.BoardItem.TextBestTime.maxChars = current.BoardItem.TextBestTime.text.Length;
			current.BoardItem.TextBestTime.Commit();
			
			current.BoardItem.SpriteClock.gameObject.SetActive(false);
			
			current.BoardItem.SpriteStar.SetSprite("stars-000");
			current.BoardItem.SpriteStar.gameObject.SetActive(true);
		}

		// Setup is rerun only when the scale flag actually changes, which happens for completed
		// daily exclusives, whose text spans two lines.
		bool prevUseScale = current.BoardItem.guiAnchorBoardNumber.tk2dTextMeshUseScale;
		current.BoardItem.guiAnchorBoardNumber.tk2dTextMeshUseScale = current.IsDailyExclusive && current.Completed;
		if (current.BoardItem.guiAnchorBoardNumber.tk2dTextMeshUseScale != prevUseScale) {
			current.BoardItem.guiAnchorBoardNumber.Setup();
		}

		return current.BoardItem;
	}
	
	/// <summary>
	/// Highlights the current board only when it has a row in the filtered list. Its index is
	/// remembered and used to scroll to it, and the list is pinned to the top when the content is
	/// shorter than the visible area.
	/// </summary>
	public void MarkSelectedBoard()
	{
		if (CurrentBoardData != null && CurrentBoardData.BoardItem != null && ListCurrentBoardData.Contains(CurrentBoardData))
		{
			CurrentBoardData.BoardItem.SpriteBackground.color = BoardList.ITEM_SELECTED;
			CurrentBoardData.BoardItem.SpriteBackground.gameObject.SetActive(true);

			LastScrollbarIndex = ListCurrentBoardData.IndexOf(CurrentBoardData);

			if (ScrollableArea.ContentLength < ScrollableArea.VisibleAreaLength)
			{
				ScrollableArea.contentContainer.transform.SetY(0f);
			}
			else
			{
				ScrollableArea.contentContainer.transform.SetY(BoardList.ITEM_HEIGHT * (LastScrollbarIndex <= 1 ? 0 : LastScrollbarIndex - 2));
			}

			ScrollableArea.UpdateScrollbarPosition();
		}
	}
	
	/// <summary>
	/// Looks in the main board list first and then in the daily boards. A failing daily lookup is
	/// caught, and CurrentBoardData is then left unchanged.
	/// </summary>
	public void SetCurrentBoard(string file)
	{
		int foundIndex = SceneMain.Instance.TheBoardGroupList.FindBoardData(file);
		if (foundIndex != -1) {
			CurrentBoardData = SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems[foundIndex];
		} else {
			BoardData boardData = null;
			try {
				boardData = SceneMain.Instance.TheBoardGroupList.ListAllDailyBoardDataItems[file];
			} catch (Exception) {
				// Finnes ikke...
			}
			if (boardData != null) {
				CurrentBoardData = boardData;	
			}
		}
	}
	
	/// <summary>
	/// -2 means nothing is selected and nothing happens. The tutorial board gives -1, so the
	/// increment below selects index 0. The last board wraps round to index 0.
	/// </summary>
	public void SelectNextBoard()
	{
		int current = -2;
		
		if (CurrentBoardData == SceneMain.Instance.TheBoardGroupList.TutorialBoardData)
		{
			current = -1;
		}
		else if (CurrentBoardData != null)
		{
			current = SceneMain.Instance.TheBoardGroupList.FindBoardData(CurrentBoardData.BoardFile);
		}
		
		// When sorting on stars, the starting point becomes the board with the fewest stars, minus
		// one, so the increment below selects that board itself.
		if (Globals.options.SortOnStars) {	
			List<BoardData> sortList = new List<BoardData>(SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems);
			sortList.Sort((BoardData a, BoardData b) => {
				int starsComparision = a.GetNumCompletedStars().CompareTo(b.GetNumCompletedStars());
				if (starsComparision == 0)
					return a.BoardNumber.CompareTo(b.BoardNumber);
				return starsComparision;
			});
			// Start med første i lista
			current = SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems.IndexOf(sortList[0]);
			// Og sub 1 fordi at vi lenger ned under øker med 1
			current--;
		}

		if (current != -2)
		{
			current++;
						
			if (current >= SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems.Count)
			{
				current = 0;
			}
			
			SelectedBoard(SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems[current], true, false, false);
			LastScrollbarIndex = current;
		}
	}

	/// <summary>
	/// The short delay is passed to Activate; the list itself is built in OnShow through ShowList.
	/// </summary>
	public void SelectedGroup(BoardGroupItem bgi)
	{
		LastScrollbarIndex = 0;
		boardGroupItem = bgi;
		Activate(0.01f);
	}
	
	/// <summary>
	/// There are three early exits. Without a tileset, the default tileset is loaded and the chosen
	/// board is not opened. The upsell entry opens the upgrade flow. A game in progress asks for
	/// confirmation first, and the arguments are stored in fields because the reply callback only
	/// receives the result.
	/// </summary>
	public void SelectedBoard(BoardData boardData, bool forceOpen, bool isDaily, bool completedDaily)
	{
		if (SceneMain.Instance.TheTileset == null)
		{
			// Prøv og last fra startfil i stedet
			SceneMain.Instance.TheOptionsBehaviour.CurrentTilesetItem = null;
			Globals.options.Tileset = Globals.OPTION_DEFAULT_TILESET;
			SceneMain.Instance.LoadTileset(Globals.options.Tileset);
			return;
		}
		
		if(boardData.BoardFile == BoardGroupList.BOARD_UPSELL){
			SceneMain.Instance.TheGameMenuBehaviour.ButtonUpgrade();
			return;
		}
		
        if (SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING &&
            SceneMain.Instance.TheBoard.StartedTime) {
            MessageBoxBoardData = boardData;
            MessageBoxIsDaily = isDaily;
            MessageBoxCompletedDaily = completedDaily;
            SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO,
					                  Globals.textManager.GetText("message load board"),
					                  Globals.textManager.GetText("Yes"),
					                  Globals.textManager.GetText("No"),
					                  "",
					                  MessageBoxLoadBoardReply
			);
			return;
		}
		
		ShowAdBeforeBoard(boardData, isDaily, completedDaily);
	}

	/// <summary>
	/// Any answer other than CONFIRM drops the stored selection, and the current game continues.
	/// </summary>
	public void MessageBoxLoadBoardReply(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM && MessageBoxBoardData != null)
		{
            ShowAdBeforeBoard(MessageBoxBoardData, MessageBoxIsDaily, MessageBoxCompletedDaily);
		}
	}

    /// <summary>
    /// Stores the arguments in the message box fields before loading, so they always match the
    /// board being loaded.
    /// </summary>
    void ShowAdBeforeBoard(BoardData boardData, bool isDaily, bool completedDaily) {
        MessageBoxBoardData = boardData;
        MessageBoxIsDaily = isDaily;
        MessageBoxCompletedDaily = completedDaily;
        LoadBoard(MessageBoxBoardData, MessageBoxIsDaily, MessageBoxCompletedDaily);
    }
		
    /// <summary>
    /// IndexOf returns -1 for a board outside the filtered list, for example a daily board.
    /// MarkSelectedBoard then skips the highlight and scroll.
    /// </summary>
    void LoadBoard(BoardData boardData, bool isDaily, bool completedDaily) {
        LastScrollbarIndex = ListCurrentBoardData.IndexOf(boardData);
        CurrentBoardData = boardData;
        MarkSelectedBoard();
			
        // Dekk til board
        SceneMain.Instance.TheBoard.Show();
			
        // Sett nye verdier
        SceneMain.Instance.TheBoard.CreateBoard(boardData.BoardFile, false);
			
        // The panel and the active menu button are closed only when the list was visible, so
        // loading from elsewhere does not try to hide a hidden panel.
        if (PanelState == PANEL_STATE.SHOWING) {
				
				// Skjul panelet
				Hide(0.01f, true);
				SceneMain.Instance.TheGameMenuBehaviour.DeactivateActiveButton();
				SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
			}
			
        if (SceneMain.Instance.CurrentBarPanel != null &&
            SceneMain.Instance.CurrentBarPanel.PanelState == PANEL_STATE.SHOWING) {
				
				SceneMain.Instance.CurrentBarPanel.Activate(-1f);
			}
			
        // Slå av panel        
		SceneMain.Instance.TransformPanelRightStartup.gameObject.SetActive(false);
			
        Globals.goalManager.SetPlayedBoard();
    }

	/// <summary>
	/// Each tab button resets the scroll to the top before rebuilding with its filter.
	/// </summary>
	public void ButtonListAll()
	{
		LastScrollbarIndex = 0;
		ShowList(Board.LIST_TYPE.ALL);
	}

	public void ButtonListFinished()
	{
		LastScrollbarIndex = 0;
		ShowList(Board.LIST_TYPE.FINISHED);
	}
	
	public void ButtonListUnfinished()
	{
		LastScrollbarIndex = 0;
		ShowList(Board.LIST_TYPE.UNFINISHED);
	}

}
