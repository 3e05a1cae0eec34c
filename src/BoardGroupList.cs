/*
 * Builds the board catalogue and lays it out as a scrolling list of group rows. Setup creates the
 * tutorial and upsell records, a dated window of daily boards and an ordered list of regular
 * boards whose optional packs are appended at the tail depending on player options. ShowList
 * returns previous rows to the pool and stacks new ones downward at ITEM_HEIGHT spacing: the daily
 * item, groups of up to 100 boards, an optional premium header with its groups, and an optional
 * upsell item. Load and Save forward to every record, and OnShow rebuilds everything once the
 * calendar day has changed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PathologicalGames;

public class BoardGroupList :NorvitiaPanel{

	public const string BOARD_UPSELL = "upsell";

	#region PATH
		public const string PATH_DAILY = "daily/daily-";
	#endregion

	#region NUM
		/// <summary>
		/// Number of distinct daily board files; daily paths cycle through 001 to this count.
		/// </summary>
		public const int NUM_DAILY = 430;
		public const int NUM_RATE = 50;
		public const int NUM_SECRET = 50;
		public const int NUM_STANDARD = 50;
		public const int NUM_NEW_FREE = 600;
		public const int NUM_NEW = 1800;
		public const int NUM_PREMIUM_FREE = 50;
		public const int NUM_PREMIUM = 200;
		public const int NUM_PREMIUM2 = 200;
		public const int NUM_PREMIUM3 = 200;
		/// <summary>
		/// Maximum number of boards shown per group row.
		/// </summary>
		public const int NUM_GROUP_ITEMS = 100;
	#endregion

	public static Color ITEM_UNSELECTED_1 = new Color( 1f, 1f, 1f, 0.05f );
	public static Color ITEM_UNSELECTED_2 = new Color( 1f, 1f, 1f, 0f );
	public const float ITEM_HEIGHT = 50f;
	public const float LIST_OFFSET = 40f;

	public tk2dSlicedSprite SpriteBackground;
	public tk2dUIScrollbar Scrollbar;

	public Transform PrefabBoardItem;
	public Transform PrefabBoardGroupItem;
	public Transform PrefabBoardHeaderItem;

	public Transform TransformListParent;
	public tk2dUIScrollableArea ScrollableArea;
	public BoxCollider ColliderScrollableArea;

	public BoardData TutorialBoardData;
	public BoardData UpsellBoardData;

	public Dictionary<string, BoardData> ListAllDailyBoardDataItems = new Dictionary<string, BoardData>();
	/// <summary>
	/// Regular boards in display order; index i holds board number i + 1, which ShowListCode and
	/// GetGroupPercentage rely on.
	/// </summary>
	public List<BoardData> ListAllBoardDataItems = new List<BoardData>();
	/// <summary>
	/// Group and header rows spawned by the last ShowList; the daily and upsell items are kept
	/// outside it and survive DespawnItems.
	/// </summary>
	private List<Transform> ListSpawnedItems = new List<Transform>();

	/// <summary>
	/// Midnight of the day Setup last ran, compared in OnShow to detect a new day.
	/// </summary>
	private DateTime dateLastRanSetup = DateTime.Now;

	private BoardItem DailyBoardItem;
	private BoardItem UpsellBoardItem;

	public int rateBoardNum = -1;
	public int secretBoardNum = -1;

	private bool hasCreatedBoardItems = false;
	public bool hasRunSetup = false;

	public override Transform GetPanelTransform(){
		return SceneMain.Instance.TransformPanelRightBoardsGroups;
	}

	public override PANEL_TYPE GetPanelType (){
		return NorvitiaPanel.PANEL_TYPE.MAIN;
	}

	public override bool HasAds(){
		return false;
	}

	private void CreateBoardItems(){
		// The daily and upsell items are spawned once, hidden, and then passed back to
		// BoardList.CreateItem on every ShowList.
		if( !hasCreatedBoardItems ){
			SpawnPool myPool = PoolManager.Pools[ "PoolMain" ];

			Transform trans = myPool.Spawn( PrefabBoardItem );
			DailyBoardItem = trans.GetComponent<BoardItem>();
			DailyBoardItem.trans.gameObject.SetActive( false );
			DailyBoardItem.trans.parent = TransformListParent;

			trans = myPool.Spawn( PrefabBoardItem );
			UpsellBoardItem = trans.GetComponent<BoardItem>();
			UpsellBoardItem.trans.gameObject.SetActive( false );
			UpsellBoardItem.trans.parent = TransformListParent;

			hasCreatedBoardItems = true;
		}
	}

	public void ForceSetup(){
		SceneMain.Instance.TheDailyScreenBehaviour.PreviouslySelectedDate = DateTime.Now;
		// Clearing the flag makes Load run Setup again, which rebuilds the daily window for the
		// current date.
		hasRunSetup = false;
		Load( NorvitiaSave.SaveType.Local );
	}

	public void Load( NorvitiaSave.SaveType saveType ){
		if( !hasRunSetup ){
			// Setup must run first because it fills the lists that the loops below load; ShowList,
			// called from Setup, sets hasRunSetup.
			Setup();
		}
		foreach( KeyValuePair<string, BoardData> item in ListAllDailyBoardDataItems ){
			item.Value.Load( saveType );
		}
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			ListAllBoardDataItems[ i ].Load( saveType );
		}
	}

	public void Save(){
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			ListAllBoardDataItems[ i ].Save();
		}
		foreach( KeyValuePair<string, BoardData> item in ListAllDailyBoardDataItems ){
			item.Value.Save();
		}
	}

	public void CompleteBoardsToFrom( int from, int to ){
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			BoardData boardData = ListAllBoardDataItems[ i ];
			if( boardData != null && boardData.BoardNumber >= from && boardData.BoardNumber <= to ){
				// Changes only memory; the values reach storage on the next Save. The range is
				// inclusive on both ends.
				boardData.CompletedTime = 120;
				boardData.CompletedStars[2] = true;
				boardData.CompletedStars[1] = true;
				boardData.CompletedStars[0] = true;
				boardData.Completed = true;
			}
		}
	}

	public void CompleteDailyBoardsToFrom( int from, int to ){
		foreach( KeyValuePair<string, BoardData> item in ListAllDailyBoardDataItems ){
			BoardData boardData = item.Value;
			if( boardData != null && boardData.BoardNumber >= from && boardData.BoardNumber <= to ){
				boardData.CompletedTime = 120;
				boardData.CompletedStars[2] = true;
				boardData.CompletedStars[1] = true;
				boardData.CompletedStars[0] = true;
				boardData.Completed = true;
			}
		}
	}

	public void ResetBoardsToFrom( int from, int to ){
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			BoardData boardData = ListAllBoardDataItems[ i ];
			if( boardData != null && boardData.BoardNumber >= from && boardData.BoardNumber <= to ){
				boardData.ClearBoard();
				// Unlike the complete methods, a reset deletes the stored key at once.
				boardData.ClearSave();
			}
		}
	}

	public void ResetDailyBoardsToFrom( int from, int to ){
		foreach( KeyValuePair<string, BoardData> item in ListAllDailyBoardDataItems ){
			BoardData boardData = item.Value;
			if( boardData != null && boardData.BoardNumber >= from && boardData.BoardNumber <= to ){
				boardData.ClearBoard();
				boardData.ClearSave();
			}
		}
	}

	public void ClearBoards(){
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			BoardData boardData = ListAllBoardDataItems[ i ];
			if( boardData != null ){
				boardData.ClearBoard();
				boardData.ClearSave();
			}
		}
		foreach( KeyValuePair<string, BoardData> item in ListAllDailyBoardDataItems ){
			BoardData boardData = item.Value;
			if( boardData != null ){
				boardData.ClearBoard();
				boardData.ClearSave();
			}
		}
	}

	public int GetTodaysDailyBoard( int offset ){
		// Days since a fixed start date, truncated, plus offset and one, wrapped to NUM_DAILY; for
		// example, 429 days with offset 0 gives 430 % 430 = 0.
		return ( ( int )( DateTime.Now - new DateTime( 2017, 11, 21 ) ).TotalDays + offset + 1 ) % NUM_DAILY;
	}

	public int GetDailyBoard( DateTime day ){
		return ( ( int )( day - new DateTime( 2017, 11, 21 ) ).TotalDays + 1 ) % NUM_DAILY;
	}

	public string GetDailyBoardPath( DateTime dt ){
		// Adds one and pads to three digits, so index 0 becomes "daily/daily-001" and index 429
		// becomes "daily/daily-430".
		return PATH_DAILY + ( GetDailyBoard( dt ) + 1 ).ToString().PadLeft( 3, '0' );
	}

	private void CreateDailyBoardDataItems(){
		// The window runs from the first of the month twelve months back through today, at most
		// 397 days, fewer than NUM_DAILY, so no path repeats and Add does not throw.
		DateTime now = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day );
		DateTime dt = new DateTime( DateTime.Now.Year, DateTime.Now.Month, 1 );
		dt = dt.AddMonths( -12 );

		TimeSpan timeSpan = now - dt;

		ListAllDailyBoardDataItems.Clear();

		for( int i = 0; i <= timeSpan.Days; i++ ){
			BoardData bd = new BoardData();
			bd.BoardItem = null;
			bd.BoardFile = GetDailyBoardPath( dt.AddDays( i ) );
			bd.BoardNumber = i + 1;
			bd.IsDailyExclusive = true;
			bd.Load( NorvitiaSave.SaveType.Local );
			ListAllDailyBoardDataItems.Add( bd.BoardFile, bd );
		}

		// Deletes the saved results of every daily file outside the window, so stale daily
		// progress does not carry into a later cycle.
		for( int i = 0; i < NUM_DAILY; i++ ){
			string boardFile = PATH_DAILY + ( i + 1 ).ToString().PadLeft( 3, '0' );
			if( !ListAllDailyBoardDataItems.ContainsKey( boardFile ) ){
				string fileName = boardFile.Replace( @"/", "-" );
				NorvitiaSave.DeleteKey( "s.b." + fileName );
			}
		}
	}

	public int GetBoardPack1Num(){
		if( Globals.HasLimitedStandardBoards() ){
			// With limited standard boards, pack 1 also unlocks new boards 601 to 1800 (1200) on
			// top of premium 51 to 250 (200), hence 1400.
			return 1400;
		}
		return 200;
	}

	public int GetBoardPack2Num(){
		return 200;
	}

	public int GetBoardPack3Num(){
		return 200;
	}

	private void Setup(){
		dateLastRanSetup = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day );

		CreateBoardItems();

		GetTodaysDailyBoard( 0 );

		TutorialBoardData = new BoardData();
		TutorialBoardData.BoardItem = null;
		TutorialBoardData.BoardFile = "standard/tutorial";

		UpsellBoardData = new BoardData();
		UpsellBoardData.BoardItem = null;
		UpsellBoardData.BoardFile = BOARD_UPSELL;

		CreateDailyBoardDataItems();

		// Order matters: optional packs are appended last so ShowList can split them off the tail
		// by count.
		ListAllBoardDataItems.Clear();

		AddBoardData( "standard/", 0, NUM_STANDARD, false );
		AddBoardData( "premium/premium-", 0, NUM_PREMIUM_FREE, false );

		if( Globals.options.DidRate ){
			AddBoardData( "rate/rate-", 0, NUM_RATE, true );
		}

		if( Globals.options.foundSecret ){
			AddBoardData( "secret/secret-", 0, NUM_SECRET, true );
		}

		AddBoardData( "new/new-", 0, NUM_NEW_FREE, false );

		if( !Globals.HasLimitedStandardBoards() || ( Globals.options.KulKar && !Globals.options.RevokedKulKar ) ){
			AddBoardData( "new/new-", NUM_NEW_FREE, NUM_NEW, false ); // 600-1799. 
		}

		if( Globals.options.KulKar && !Globals.options.RevokedKulKar ){
			AddBoardData( "premium/premium-", NUM_PREMIUM_FREE, NUM_PREMIUM + NUM_PREMIUM_FREE, true );
		}

		if( Globals.options.KulKar2 && !Globals.options.RevokedKulKar2 ){
			AddBoardData( "premium2/premium2-", 0, NUM_PREMIUM2, true );
		}
		if( Globals.options.KulKar3 && !Globals.options.RevokedKulKar3 ){
			AddBoardData( "premium3/premium3-", 0, NUM_PREMIUM3, true );
		}

		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			BoardData boardData = ListAllBoardDataItems[ i ];
			if( boardData != null ){
				boardData.BoardNumber = i + 1;
			}
		}

		// Zero-based list indexes, or -1 when that board was not added.
		rateBoardNum = FindBoardData( "rate/rate-001" );
		secretBoardNum = FindBoardData( "secret/secret-001" );

		ShowList();
	}

	private void AddBoardData( string path, int startNum, int endNum, bool isNew ){
		// File numbers run from startNum + 1 to endNum; for example, ("new/new-", 600, 1800) adds
		// new-601 through new-1800.
		for( int i = startNum; i < endNum; i++ ){
			BoardData bd = new BoardData();
			bd.BoardFile = path + ( i + 1 ).ToString().PadLeft( 3, '0' );
			bd.BoardNumber = ListAllBoardDataItems.Count + 1;
			bd.IsNew = isNew;
			ListAllBoardDataItems.Add( bd );
		}
	}

	public void DespawnItems(){
		SpawnPool myPool = PoolManager.Pools[ "PoolMain" ];
		for( int i = 0; i < ListSpawnedItems.Count; i++ ){
			myPool.Despawn( ListSpawnedItems[ i ] );
		}
		ListSpawnedItems.Clear();
	}

	public void ShowList(){
		int counter = 0;
		float y = 0f;

		DespawnItems();

		// The daily row sits at y 0; each further row moves 50 units down and increments counter,
		// which sizes the scroll content.
		CreateSpecialItem( true, false, 0, y );
		y -= ITEM_HEIGHT;
		counter++;

		int listCount = ListAllBoardDataItems.Count;

		// Subtracting the pack sizes leaves the free boards at the head of the list; the packs,
		// appended last by Setup, follow under the premium header.
		if( Globals.options.KulKar && !Globals.options.RevokedKulKar ){
			listCount -= SceneMain.Instance.TheBoardGroupList.GetBoardPack1Num();
		}
		if( Globals.options.KulKar2 && !Globals.options.RevokedKulKar2 ){
			listCount -= SceneMain.Instance.TheBoardGroupList.GetBoardPack2Num();
		}
		if( Globals.options.KulKar3 && !Globals.options.RevokedKulKar3 ){
			listCount -= SceneMain.Instance.TheBoardGroupList.GetBoardPack3Num();
		}
		ShowListCode( 1, listCount, 0, ref y, ref counter );
		if( SceneMain.Instance.TheUpgradeBehaviour.KjoptEnPakke() ){
			CreateHeaderItem( Globals.textManager.GetText( "premium boards" ), counter, y );
			y -= ITEM_HEIGHT;
			counter++;
			// The premium groups pass listCount as adjustNumber, so their labels restart at 1;
			// with 350 free boards, boards 351 to 450 show as "1-100".
			ShowListCode( listCount + 1, ListAllBoardDataItems.Count, listCount, ref y, ref counter );
		}

		if( SceneMain.Instance.TheUpgradeBehaviour.IkkeKjoptAllePakker() ){
			CreateSpecialItem( false, true, counter, y );
			y -= ITEM_HEIGHT;
			counter++;
		}else{
			if( UpsellBoardItem != null ){
				UpsellBoardItem.trans.gameObject.SetActive( false );
			}
		}

		// For example, 20 rows give 1010 units of content, and a wheel step of 25 / 1010 moves
		// about half a row.
		ScrollableArea.ContentLength = ITEM_HEIGHT * counter + 10f;
		ScrollableArea.VisibleAreaLength = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height - LIST_OFFSET;
		Scrollbar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 25 / ScrollableArea.ContentLength;
		if( SceneMain.Instance.TheBoardList.CurrentBoardData != null && SceneMain.Instance.TheBoardList.CurrentBoardData.BoardGroupItem != null ){
			SceneMain.Instance.TheBoardList.CurrentBoardData.BoardGroupItem.SpriteBackground.color = BoardList.ITEM_SELECTED;
			SceneMain.Instance.TheBoardList.CurrentBoardData.BoardGroupItem.SpriteBackground.gameObject.SetActive( true );

			if( Scrollbar != null && Scrollbar.gameObject.activeInHierarchy ){
				int selectedIndex = ListSpawnedItems.IndexOf( SceneMain.Instance.TheBoardList.CurrentBoardData.BoardGroupItem.trans );
				// Scrolls so the selected row is near the top: index 0 or 1 gives no offset, and
				// index 5 scrolls 200 units.
				ScrollableArea.contentContainer.transform.SetY( ITEM_HEIGHT * ( selectedIndex <= 1 ? 0 : selectedIndex - 1 ) );
				ScrollableArea.UpdateScrollbarPosition();
			}
		}
	
		hasRunSetup = true;
	}

	public void ShowListCode( int start, int listCount, int adjustNumber, ref float y, ref int counter ){
		// Groups are 1-based inclusive ranges; with start 1 and listCount 750, rows cover 1-100,
		// 101-200, ... 701-750.
		for( int i = start; i < listCount; i += NUM_GROUP_ITEMS ){
			int toNum = i + ( NUM_GROUP_ITEMS - 1 );
			if( toNum > listCount ){
				toNum = listCount;
			}
			BoardGroupItem groupItem = CreateItem( i, toNum, counter, y, adjustNumber );
			y -= ITEM_HEIGHT;
			counter++;
			// Converts the 1-based range to list indexes and points each board's BoardGroupItem at
			// this row.
			for( int k = i - 1; k < toNum; k++ ){
				if( k >= 0 && k < ListAllBoardDataItems.Count ){
					ListAllBoardDataItems[ k ].BoardGroupItem = groupItem;
				}
			}
			if( i == 1 ){
				SceneMain.Instance.TheBoardList.boardGroupItem = groupItem;
			}
		}
	}

	public void CreateSpecialItem( bool isDaily, bool isUpsell, int counter, float y ){
		if( isDaily ){
			string day = SceneMain.Instance.TheBoardGroupList.GetDailyBoardPath( DateTime.Now );
			BoardData bd = null;
			try{
				// A missing entry for today's path throws and leaves bd null, which BoardItem
				// handles when clicked.
				bd = SceneMain.Instance.TheBoardGroupList.ListAllDailyBoardDataItems[ day ];
			}catch( Exception ){
			}
			DailyBoardItem = SceneMain.Instance.TheBoardList.CreateItem( bd, 0, counter, y, false, true, TransformListParent, DailyBoardItem );
		}else if( isUpsell ){
			UpsellBoardItem = SceneMain.Instance.TheBoardList.CreateItem( UpsellBoardData, 0, counter, y, false, false, TransformListParent, UpsellBoardItem );
			UpsellBoardItem.SpriteBoard.SetSprite( SceneMain.Instance.SpriteCollectionMain, "info" );
			UpsellBoardItem.SpriteStar.gameObject.SetActive( false );
		}
	}

	public BoardGroupItem CreateItem( int fromBoard, int toBoard, int counter, float y, int adjustNumber ){
		Transform trans = PoolManager.Pools[ "PoolMain" ].Spawn( PrefabBoardGroupItem );
		trans.parent = TransformListParent;
		trans.name = "Item-" + counter.ToString().PadLeft( 3, '0' );
		trans.localPosition = new Vector3( 0, y, 0 );

		BoardGroupItem boardGroupItem = trans.GetComponent< BoardGroupItem >();

		ListSpawnedItems.Add( boardGroupItem.trans );

		boardGroupItem.FromBoard = fromBoard;
		boardGroupItem.ToBoard = toBoard;
		boardGroupItem.AdjustNumber = adjustNumber;

		boardGroupItem.SpriteBackground.color = ITEM_UNSELECTED_1;
		boardGroupItem.SpriteBackground.gameObject.SetActive( true );

		boardGroupItem.LabelDescription.text = string.Format( "{0} {1}-{2}", Globals.textManager.GetText( "boards" ), fromBoard - adjustNumber, toBoard - adjustNumber );
		// maxChars is set to the text length before Commit so the whole label is drawn.
		boardGroupItem.LabelDescription.maxChars = boardGroupItem.LabelDescription.text.Length;
		boardGroupItem.LabelDescription.Commit();

		int percent = GetGroupPercentage( fromBoard, toBoard );

		string progress = "";
		// An empty string hides progress for untouched groups; a full group gets a tk2d colour tag
		// ahead of its percentage.
		if( percent == 0 ){
			progress = "";
		}else if( percent == 100 ){
			progress = "^cFF0F" + percent.ToString() + "%";
		}else{
			progress = percent.ToString() + "%";
		}

		boardGroupItem.LabelProgress.text = progress;
		boardGroupItem.LabelProgress.maxChars = boardGroupItem.LabelProgress.text.Length;
		boardGroupItem.LabelProgress.Commit();

		return boardGroupItem;
	}

	public void CreateHeaderItem( string header, int counter, float y ){
		Transform trans = PoolManager.Pools[ "PoolMain" ].Spawn( PrefabBoardHeaderItem );
		trans.parent = TransformListParent;
		trans.name = "Item-" + counter.ToString().PadLeft( 3, '0' );
		trans.localPosition = new Vector3( 0, y, 0 );

		BoardHeaderItem headerItem = trans.GetComponent< BoardHeaderItem >();

		ListSpawnedItems.Add( headerItem.trans );

		headerItem.LabelHeader.text = header;
		headerItem.LabelHeader.maxChars = header.Length;
		headerItem.LabelHeader.Commit();
	}

	public override void OnShow(){
		tk2dUIScrollableArea.ActiveSwipeList = null;

		DateTime now = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day );
		// A date change rebuilds the daily window and lists; otherwise only the rows are laid out
		// again.
		if( now.Year != dateLastRanSetup.Year || now.Month != dateLastRanSetup.Month || now.Day != dateLastRanSetup.Day ){
			ForceSetup();
		}else{
			ShowList();
		}
	}

	public int CountNumAllStarsCompletedBoards(){
		int num = 0;
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			BoardData bd = ListAllBoardDataItems[ i ];
			// Counts only regular boards; daily records are not included.
			if( bd.CompletedStars[0] && bd.CompletedStars[1] && bd.CompletedStars[2] ){
				num++;
			}
		}
		return num;
	}

	public int GetGroupPercentage( int fromBoard, int toBoard ){
		int numCompleted = 0;
		int progress = 0;
		for( int i = fromBoard - 1; i < toBoard; i++ ){
			if( i >= 0 && i < ListAllBoardDataItems.Count ){
				BoardData bd = ListAllBoardDataItems[ i ];
				if( bd != null ){
					if( bd.CompletedStars[0] ){
						numCompleted++;
					}
					if( bd.CompletedStars[1] ){
						numCompleted++;
					}
					if( bd.CompletedStars[2] ){
						numCompleted++;
					}
				}
			}
		}
		// Stars earned over three per board, with integer division; for example, 150 stars in
		// boards 1-100 give 15000 / 300 = 50.
		progress = ( numCompleted * 100 ) / ( ( toBoard - fromBoard + 1 ) * 3 );

		// Integer division would show 0% for a few stars (1 star of 300 gives 0), so any progress
		// is shown as at least 1%.
		if( numCompleted != 0 && progress == 0 ){
			progress = 1;
		}

		return progress;
	}

	/// <summary>
	/// Returns the zero-based list index, not the board number, or -1 if no board has that path.
	/// </summary>
	public int FindBoardData( string file ){
		for( int i = 0; i < ListAllBoardDataItems.Count; i++ ){
			if( ListAllBoardDataItems[ i ].BoardFile == file ){
				return i;
			}
		}
		return -1;
	}
}
