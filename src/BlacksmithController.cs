using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BlacksmithController : MonoBehaviour {
	// When On Start() it calls UIUtils.AdjustThreshold(), 
	// UIUtils.GoodDragThreshold() extracts a "good" 
	// drag threshold.
				int		dragThreshold;
	private		int		stationId		=   -1;

	public		GameObject	leftScroll;
	public		GameObject	rightScroll;
	public		Transform[]	workStations;

	public	GameObject		smithMenu;
	public	RectTransform	runeMenu;
	public	Transform		equipSlotParent1;
	public	Transform		equipSlotParent2;
	public	Transform		invSlotParent;
	public	Transform		invTabParent;
	public	ItemSlot		itemSlotPrefab;
	public	InvTab			invTabPrefab;
	public	ItemInfoBox		infoBoxPrefab;

	public	GameObject		shardMenu;
	public	Button[]		shardBtns;
	public	GameObject		exchanger;
	public	TextMeshProUGUI	exchFrom;
	public	TextMeshProUGUI	exchTo;
	private const int RUNE_TAB = 6;
	private static string[] shardColors = new string[] {
		"#003300", "#000066", "#330066", "#660000"
	};
	private static int[] exchSizes = new int[] {
		1, 2, 5, 10, 20, 50, 100, 200, 500, 1000
	};
	private const	int EXCH_DOWN_RATE	= 5;
	private const	int EXCH_UP_RATE	= 10;

	public	GameObject	coinBar;
	public	Text		coinText;
	public	Text[]		shardText;

	public	GameObject	dustBar;
	public	Text		dustText;

	private	const	int	MODE_STARS	= 1;
	private	const	int	MODE_PLUSES	= 2;
	private	const	int	MODE_REDUCE	= 3;

	// stores the time whenever mouse is pressed down
	private	float		mouseDownTime;

	// stores the mousePosition when mouse/screen is pressed down
	private	Vector3		mouseDownPos;

	// camera rotation when the mouse/screen was pressed down
	private	Vector3		cameraDragStart;
	private	bool		runeStation		= false;

	// Keeps track of whether if the screen is in dragging mode
	private	bool		dragging;
	private	float		autoDragSpeed;

	// Used to calculate exactly how many pixels a 2D image has to move in screen
	// to make it turn a certain degree.
	// Used for the calculation of cameraAngle.
	private	float		pixelsPerDegree;
	/// <summary>
	/// Static so the camera angle survives leaving and reloading the scene, kept in the range -180
	/// to 180 by TurnCameraY.
	/// </summary>
	private static float cameraAngle = 0.0f;

	// Total number of degree to spin by. Can be positive or negative.
	// 160 means to spin by 160 degree, from current position.
	// This is used for auto-snap feature after the user drags their screen,
	// it will automatically decide how many degress to spin by.
	private	float	scrollDist;
	private	const	float	SCROLL_SPEED	= 100.0f;
	private	const	float	DRAG_INERTIA	= 5.0f;

	// Raycast Info
	// stores which layers are going to be hit by the raycast line
	// in this case, it stores "Player" layer
	private	int		rayMask;
	// defines the length of raycast line
	private	const	float	MAX_RAY_LENGTH	= 20.0f;
	private	GameObject	activeMenu;
	private	ItemSlot[]	equipSlots;
	private	ItemSlot[]	invSlots;
	private	InvTab[]	invTabs;
	private	int	smithBag;
	private	int	smithIdx;
	private	long	actionCoins;
	private	int		actionMode	= MODE_STARS;
	private	ItemInfoBox	infoBox;	// Info box for current item
	private	ItemInfoBox compareBox;		// Info box for another item for comparison

	private	int		exchFromShard;
	private	int		exchToShard;
	private	int		exchMultiplier;
	private	int		exchMax;

	//
	// Start() - initial setup of components
	//
	private void Start () {
		// Init drag threshold
		UIUtils.AdjustThreshold();
		// Doubled so small finger wobble during a tap does not start a camera drag.
		dragThreshold = UIUtils.GoodDragThreshold() * 2;

		// Calculates pixels moved on the screen for 1 degree rotation of the camera
		// x1 = Viewport's Right side (1) at distance 3 in 3D world
		// x2 = Viewport's Left side  (-1) at distance 3 in 3D world
		// 0 refers to only X axis, then convert the 3D coordinate to screen coordinate
		// by calling WorldToScreenPoint(Vector3 pos) on a valid camera
		this.pixelsPerDegree = (Camera.main.WorldToScreenPoint(new Vector3(1, 0, 3)).x - Camera.main.WorldToScreenPoint(new Vector3(-1, 0, 3)).x) / 30;

		// Camera.transform - Position, rotation and scale of an object.
		// Camera.transform.rotation - The rotation as Euler angles in degrees
		this.cameraDragStart = Camera.main.transform.rotation.eulerAngles;

		// The value of layer be 1 << #ofLayers. In here, "Player" layer
		this.rayMask = LayerMask.GetMask( "Player" );

		// Tutorial: need to go to BlackSmith to upgrade item to "+1".
		if ( TutorialSystem.IsReady( TutorialSystem.ID.Blacksmith ) ) {
			GameManager.ts.Show( TutorialTextBox.Position.Middle,
				"Click on the anvil to improve items.", true );

			// Deactivate Blacksmith scene tutorial hint
			TutorialSystem.SetDone( TutorialSystem.ID.Blacksmith );

			// Save game to keep track of new tutorial hint status
			GameManager.SaveSoon();
		} //if

		// camera angle between -180 to 180; negative for left, positive for right
		if (Mathf.Abs (cameraAngle) > 150) {
			// Angles beyond 150 either way are reset to the front view on load.
			cameraAngle = 0;
		} //if
		
		// set camera to previous angle -> if user was previously on a scene and
		// return back to blacksmith, the camera will turn to the angle where user was initially at
		this.TurnCameraY( BlacksmithController.cameraAngle );

		// While the runecraft table is still locked, auto-scroll away from the front view
		if ( cameraAngle == 0 && GameManager.SceneLocked( "TowerSel" ) ) {
			// Only applies when returning at the front view; Update then spins the camera 90
			// degrees left at SCROLL_SPEED.
			scrollDist = -90;
		} //if
	} //method

	//
	// Update() -  updating aspects of the game that are out of the init() state
	//
	private void Update () {
		// get the inital time when the mouse/screen has been pressed
		// reset variables for dragging and auto scrolling mode
		if ( Input.GetMouseButtonDown( 0 ) ) {
			dragging		= false;
			autoDragSpeed	= 0;

			// A zero mouseDownTime marks the press as ignored, which blocks both dragging and the
			// click check on release.
			mouseDownTime	= Time.time;

			// if the menu is active, ignore the player's input
			if ( activeMenu != null && activeMenu.activeSelf ) {
				mouseDownTime = 0;
			} //if

			// if the side menu is active, ignore the player's input
			if ( GameManager.sideBar.activeMenu != null ) {
				mouseDownTime = 0;
			} //if

			// store mouse position when pressed, for dragging calculation
			// used for determining drag/swim distance
			mouseDownPos    = Input.mousePosition;

			// store camera rotation at the start of the drag
			cameraDragStart = Camera.main.transform.rotation.eulerAngles;
		} 

		// detect if the screen/mouse button has been kept down for dragging purpose
		else if ( mouseDownTime > 0 && Input.GetMouseButton(0) ) {
			// Differences between current position and the position where user originally clicked
			Vector3 diffMouseTouch = Input.mousePosition - mouseDownPos;

			// check if the drag distances is larger than drag threshold
			// then we can consider the user is dragging and not merely clicking
			if(Mathf.Abs(diffMouseTouch.x) > dragThreshold || Mathf.Abs(diffMouseTouch.y) > dragThreshold){
				dragging = true;
			} //if

			// move camera in the X axis for cameraAngle degrees
			if(dragging){
				// Rotation is measured from the angle at press time, not accumulated per frame, so
				// the result tracks the total finger offset.
				this.TurnCameraY(cameraDragStart.y - (diffMouseTouch.x / pixelsPerDegree));
			} //if
		} 

		// detect if the screen/mouse button is lifted up after dragging
		// then keep the camera spinning, slowing down over time
		else if ( mouseDownTime > 0 && Input.GetMouseButtonUp(0) ) {
			// the left/right distance from mouse down position and mouse up position
			// This is a Vector3 Vector, NOT scalar
			// div. by pixelPerDegree because the camera is rotating
			Vector3 finalDrag = Input.mousePosition - mouseDownPos;

			// if dragging and passed the set threshold, then determine the degree to auto spin after drag
			if (dragging){
				// Release speed in degrees per second: offset over press duration, converted to
				// degrees; e.g. 400 px in 0.5 s at 20 px/degree gives -40.
				autoDragSpeed = -finalDrag.x / (Time.time - mouseDownTime) / pixelsPerDegree;
			} else{
				// A press that never passed the threshold counts as a tap on the scene.
				this.CheckClick();
			} //if else
		} //if
		
		// automatically snap the camera to X axis of view
		if (scrollDist != 0) {
			// reset dragging and auto scroll mode
			dragging		= false;
			// A pending snap overrides both finger drag and inertia.
			autoDragSpeed	= 0;

			// Move by SCROLL_SPEED degree to the intended direction - left or right.
			float move = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;

			// if the total scroll distance has been reached
			if (Mathf.Abs(move) > Mathf.Abs(scrollDist)) {
				// Clamp the last step so the snap lands exactly on target and scrollDist ends at
				// zero.
				move = scrollDist;
			} //if

			scrollDist -= move;
			this.TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + move);
		} 

		// Assign the number of degree to scroll as the player's drag distance
		else if (autoDragSpeed != 0){
			// Slows down the scrolling speed, making the camera's movement smoother and slower
			autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0, (Time.deltaTime * DRAG_INERTIA));

			// Inertia decays each frame and stops below 1 degree per second.
			this.TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + autoDragSpeed * Time.deltaTime);

			// when the speed reaches a minimum limit of 1, then set it directly to 0
			if (Mathf.Abs(autoDragSpeed) < 1) {
				autoDragSpeed = 0;
			} //if
		} //if else
	} //method

	public void ScrollButton(bool right) {
		float angle = Camera.main.transform.rotation.eulerAngles.y;
		// Picks the next 90-degree station stop; the 30 and 60 offsets bias rounding so a camera
		// already near a stop moves a full step.
		float setto = right ?
			Mathf.Floor( ( angle +  30 ) / 90 ) * 90 +  90 :
			Mathf.Floor( ( angle +  60 ) / 90 ) * 90 -  90;
		scrollDist = setto - angle;
	} //method

	// function to rotate camera based on X axis
	private void TurnCameraY(float angle){
		// Only the stored angle is wrapped; the unwrapped angle is still passed to the camera,
		// which is equivalent as a rotation.
		cameraAngle = angle;
		// Range of camera turn, -180 = bring back to front from rear
		if (cameraAngle < -180) {
			cameraAngle += 360;
		}
		// 180 = bring back to front from rear
		if (cameraAngle > +180) {
			cameraAngle -= 360;
		}

		// Pitch and roll are kept from the press-time rotation; only yaw changes.
		Camera.main.transform.rotation = Quaternion.Euler(cameraDragStart.x, angle, cameraDragStart.z);
	} //method

	private void CheckClick() {
		// if the mouse/screen is being clicked, fires a raycast line to the scene
		Vector2 clickPos = Input.mousePosition;
		Ray	ray = Camera.main.ScreenPointToRay( clickPos );
		// Trigger colliders are included, so stations can use trigger volumes on the "Player"
		// layer.
		if ( Physics.Raycast( ray, out RaycastHit hit, MAX_RAY_LENGTH, rayMask, QueryTriggerInteraction.Collide ) ) {
			// Ignore input when over UI elements (e.g. Move/Skill Buttons)
			if ( UIUtils.MouseIsOverUI() ) {
				return;
			} //if

			// if the player is clicking on the "DOORS" component of
			// the blacksmith scene, close blacksmith command
			Transform	target = hit.collider.transform.parent;
			// Stations are matched by the parent of the hit collider, so colliders must sit one
			// level below the station transform.
			if ( target.name == "DOORS" ) {
				ExitBlacksmith();
				return;
			} //if

			// search for the object under "workStations" list that has the same transform as the
			// player's target; this is to determine which work station does the
			// player has clicked on
			stationId = -1;
			// Loop stops at the first match; a hit outside the list leaves stationId at -1 and no
			// case runs.
			for ( int i = 0; i < workStations.Length && stationId < 0; ++i ) {
				if ( workStations[i] == target ) {
					stationId = i;
				} //if
			} //for

			// function depends on the stationId from above
			switch ( stationId ) {
			case 0: // anvil, show the smith main menu
				coinBar.SetActive(true);
				dustBar.SetActive(false);
				runeStation = false;

				// if the player is staying at blacksmith and click the runetable, and then click 
				// at the anvil -> make currently selected tab to the first tab 
				if ( PlayerManager.viewBag == RUNE_TAB ) {
					// The rune tab is not valid at the anvil, so reset the view to the first bag.
					PlayerManager.viewBag = 1;
				} //if
				ShowSmithMenu();
				break;
			case 1: // rune, show the rune menu
				if ( GameManager.SceneLocked( "TowerSel" ) ) {
					int reqstage = GameManager.SceneReqStage("TowerSel");
					GameManager.ShowMessage(
						"Runecraft Table",
						"The runecraft table becomes available after\ncompleting " + GameManager.STAGE_NAMES[reqstage-1] + " in the campaign." );
				} //if
				else {
					coinBar.SetActive(false);
					dustBar.SetActive(true);
					runeStation = true;
					PlayerManager.viewBag = RUNE_TAB;
					ShowSmithMenu();
				} //if else
				break;
			case 2: // exchanger, show the exchanger menu
				coinBar.SetActive(true);
				dustBar.SetActive(false);
				ShowShardMenu();
				break;
			} //switch
		} //if
	} //method

	private void ShowSmithMenu(){
		// Slots and tabs are built once on first open and reused afterwards.
		if(equipSlots == null){
			// Index i shows EquipLocn i+1; the two parents and y offsets set its place in the two
			// columns.
			equipSlots = new ItemSlot[10];
			equipSlots[0] = AddSlot(this.equipSlotParent1, 0, 140);
			equipSlots[1] = AddSlot(this.equipSlotParent1, 0, 70);
			equipSlots[2] = AddSlot(this.equipSlotParent1, 0, 0);
			equipSlots[3] = AddSlot(this.equipSlotParent2, 0, 140);
			equipSlots[4] = AddSlot(this.equipSlotParent2, 0, 70);
			equipSlots[5] = AddSlot(this.equipSlotParent1, 0, -140);
			equipSlots[6] = AddSlot(this.equipSlotParent2, 0, -140);
			equipSlots[7] = AddSlot(this.equipSlotParent2, 0, 0);
			equipSlots[8] = AddSlot(this.equipSlotParent2, 0, -70);
			equipSlots[9] = AddSlot(this.equipSlotParent1, 0, -70);
		}

		if(invSlots == null){
			invSlots = new ItemSlot[PlayerBags.BAG_SIZE];
			for (int i = 0; i < invSlots.Length; ++i) {
				// 6 columns by 5 rows, 70 apart; e.g. i = 7 gives x = -35, y = 70.
				invSlots[i] = AddSlot(
					this.invSlotParent,
					(i%6*2-5)*35,
					(4-i/6*2)*35
				);
			} //for

			invTabs = new InvTab[7];
			for (int i = 0; i < invTabs.Length; ++i) {
				// Seven tabs 62 apart centered on zero; tab 6 is the rune tab.
				invTabs[i] = AddTab((i%7-3)*62);
			} //for
		} //if

		UpdateInvTabs();
		UpdateInvItems();
		UpdateCoins();

		this.smithMenu.SetActive(true);
		this.activeMenu = this.smithMenu;
	} //method

	//
	// ShowShardMenu() - initial setup of exchanger shards
	//
	private void ShowShardMenu() {
		for ( int i = 0; i < 6; ++i ) {
			TextMeshProUGUI btnText = shardBtns[i].GetComponentInChildren<TextMeshProUGUI>();
			// Buttons 0-2 trade 10 of a tier up for 1 of the next; buttons 3-5 trade 1 of tiers
			// 1-3 down for 5 of the tier below.
			int shard = i < 3 ? i :       i - 2;
			int from  = i < 3 ? EXCH_UP_RATE : 1;
			int toShard = i < 3 ? shard + 1 :    shard - 1;
			int toCount = i < 3 ? 1 :         EXCH_DOWN_RATE;
			btnText.text =
				$"<sup><color={shardColors[shard]}>{from}</color></sup>{Currency.Format(Currency.Id.small+shard)}{Currency.Format( Currency.Id.arrow )} " +
				$"<sup><color={shardColors[toShard]}>{toCount}</color></sup>{Currency.Format(Currency.Id.small+toShard)}";
		} //for
		UpdateCoins();

		shardMenu.SetActive(true);
		this.activeMenu = shardMenu;
	} //method

	public void ShowExchange(int exchNum) {
		if (exchNum < 3) {
			exchFromShard = exchNum;
			exchToShard = exchNum + 1;
			// Upward trades are limited by whole groups of 10; e.g. 47 shards allows 4.
			exchMax = (int) PlayerManager.shards[exchFromShard] / EXCH_UP_RATE;
		} else {
			exchFromShard = exchNum - 2;
			exchToShard = exchNum - 3;
			exchMax = (int) PlayerManager.shards[exchFromShard];
		}

		if (exchMax < 1) {
			string msg = "You do not have enough\n" +
				Currency.Format(Currency.Id.small + exchFromShard) +
				TreasureManager.shardNames[exchFromShard].ToLower() + "s to exchange.";
			GameManager.ShowMessage("Not Enough Shards",  msg);
		} else {
			exchMultiplier = 1;
			ShowExchSize();
			exchanger.SetActive(true);
		}
	} //method

	private void ShowExchSize() {
		// Direction follows tier order; e.g. multiplier 20 upward is 200 from, 20 to, and downward
		// is 20 from, 100 to.
		int from = (exchFromShard < exchToShard ? EXCH_UP_RATE : 1) * exchMultiplier;
		int to   = (exchFromShard < exchToShard ? 1 : EXCH_DOWN_RATE) * exchMultiplier;
		exchFrom.text =
			Currency.Format(Currency.Id.small + exchFromShard, from, shardColors[exchFromShard]);
		exchTo.text  =
			Currency.Format(Currency.Id.small + exchToShard, to, shardColors[exchToShard]);
	} //method

	public void ExchangeMinus() {
		// Steps to the next smaller preset; at 1 it stays 1.
		for (int i = exchSizes.Length - 1; i >= 0; --i) {
			if (exchMultiplier > exchSizes[i]) {
				exchMultiplier = exchSizes[i];
				break;
			}
		}
		ShowExchSize();
	} //method

	public void ExchangePlus() {
		for (int i = 0; i < exchSizes.Length; ++i) {
			if (exchMultiplier < exchSizes[i]) {
				// Capped at exchMax, so the multiplier may land between presets; the next press
				// then moves to the next preset above it.
				exchMultiplier = Mathf.Min(exchSizes[i], exchMax);
				break;
			}
		}
		ShowExchSize();
	} //method

	public void CheckExchange() {
		int from = (exchFromShard < exchToShard ? EXCH_UP_RATE : 1) * exchMultiplier;
		int to   = (exchFromShard < exchToShard ? 1 : EXCH_DOWN_RATE) * exchMultiplier;
		string msg =
			"Exchange " +
			Currency.Format(Currency.Id.small + exchFromShard, from, shardColors[exchFromShard]) +
			" for " +
			Currency.Format(Currency.Id.small + exchToShard, to, shardColors[exchToShard]) +
			" ?"
		;

		MessageBoxController MessageBox = GameManager.ShowMessage( "Exchange Shards", msg );
		MessageBox.SetMsgObj( gameObject );
		MessageBox.AddButton( "Yes", "DoExchange" );
		MessageBox.SetClose ( "No" );
	} //method

	public void DoExchange() {
		int from = (exchFromShard < exchToShard ? EXCH_UP_RATE : 1) * exchMultiplier;
		int to   = (exchFromShard < exchToShard ? 1 : EXCH_DOWN_RATE) * exchMultiplier;
		// Balance is not rechecked here; it relies on exchMax having been computed from the
		// current shards when the dialog opened.
		PlayerManager.shards[exchFromShard] -= from;
		PlayerManager.shards[exchToShard]   += to;

		GameManager.SaveSoon();

		GameManager.sm.PlaySound( SoundManager.Sound.SmithTable );
		CloseInfo();
		UpdateCoins();
	} //method

	private ItemSlot AddSlot(Transform slotParent, int x, int y){
		ItemSlot slot = Instantiate(itemSlotPrefab);
		slot.transform.SetParent(slotParent, false);
		(slot.transform as RectTransform).anchoredPosition = new Vector2(x, y);
		return slot;
	} //method

	private InvTab AddTab(int x){
		InvTab tab = Instantiate(invTabPrefab);
		tab.transform.SetParent(invTabParent, false);
		(tab.transform as RectTransform).anchoredPosition = new Vector2(x, 0);
		return tab;
	} //method

	private void UpdateInvTabs(){
		this.CloseInfo();

		for(int i = 1; i <= PlayerManager.numBags; i++){
			InvTab tab = invTabs[i-1];
			// Bag tabs are hidden at the rune station, leaving only the rune tab.
			tab.gameObject.SetActive(!this.runeStation);
			InvTab.State state = (i == PlayerManager.viewBag)
				? InvTab.State.Active
				: InvTab.State.Passive
			;
			tab.SetTab(i, state);
		}

		InvTab runeTab = invTabs[RUNE_TAB-1];
		runeTab.gameObject.SetActive(this.runeStation);
		runeTab.SetTab(RUNE_TAB,     PlayerManager.viewBag == RUNE_TAB
		                          ?  InvTab.State.ActRune
		                          :  InvTab.State.PassRune
		              );
	} //method

	private void UpdateInvItems(){
		this.CloseInfo();

		PlayerBags bags = PlayerManager.bags;

		for (int i = 0; i < equipSlots.Length; ++i) {
			EquipLocn locn = (EquipLocn) (1+i);
			// Slots from ATK_RUNE to UTL_RUNE hold runes and show only at the rune station; the rest
			// show only at the anvil.
			bool isForRunes= locn >= EquipLocn.ATK_RUNE && locn <= EquipLocn.UTL_RUNE;
			equipSlots[i].slotId = (int)locn;
			Item item = bags.EquippedItem(locn);
			equipSlots[i].SetItem(item, locn, false);
			equipSlots[i].gameObject.SetActive ( isForRunes == runeStation );

			// An empty off-hand shows the main-hand item when it is two-handed.
			if ( locn == EquipLocn.OFF_HAND && item == null ) {
				item = bags.EquippedItem( EquipLocn.MAIN_HAND );
				if ( item != null && item.twoHanded ) {
					equipSlots[i].SetItem(item, locn, false);
				} //if
			} //if
		} //for

		// Slot ids encode bag and index as bag*30 + index, decoded in ItemClicked.
		int idxBase = PlayerManager.viewBag *PlayerBags.BAG_SIZE;
		for (int i = 0; i < invSlots.Length; ++i) {
			invSlots[i].slotId = idxBase + i;
			invSlots[i].SetItem(bags.BagItem(PlayerManager.viewBag, i), EquipLocn.NONE, false);
		} //for
	} //method

	private void UpdateCoins(){
		coinText.text = FormatNum.Format(PlayerManager.coins);
		for(int i=0; i<PlayerManager.shards.Length; i++) {
			shardText[i].text = FormatNum.Format((int)PlayerManager.shards[i]);
		}
		dustText.text = FormatNum.Format(PlayerManager.dust);
	} //method

	public void RefreshInv(){
		this.UpdateInvItems();
		UpdateCoins();
	} //method

	private void TabClicked(int tabId){
		if (tabId != PlayerManager.viewBag) {
			PlayerManager.viewBag = tabId;
			this.UpdateInvTabs();
			this.UpdateInvItems();
		} //if
	} //method

	public void ItemClicked(int slotId){
		int bagId = slotId / PlayerBags.BAG_SIZE;
		int idx   = slotId % PlayerBags.BAG_SIZE;
		// When smithing a rune, check if we need to treat two-hander empty as off-hand full.
		PlayerBags bags = PlayerManager.bags;
		// Bag 0 holds equipment; index 7 is the off-hand slot, redirected to main-hand 6 for a
		// two-hander.
		if ( bagId == 0 && idx == (int)EquipLocn.OFF_HAND ) {
			Item item = bags.BagItem( bagId, idx );
			if ( item == null ) {			
				item = bags.BagItem( bagId, (int)EquipLocn.MAIN_HAND );	// Main-hand
				if ( item.twoHanded ) {
					idx = (int)EquipLocn.MAIN_HAND;
				} //if
			} //if
		} //if

		// if clicking on the same slot again, then deselect
		if ( infoBox != null && infoBox.IsShowing() &&
			 bagId == smithBag && idx == smithIdx )
		{
			CloseInfo();
			return;
		} //if

		smithBag = bagId;
		smithIdx = idx;
		Item toSmith = bags.BagItem( smithBag, smithIdx );
		if ( toSmith.IsRune() ) {
			CloseInfo();
			runeMenu.gameObject.SetActive(true);
			// Equipment runes place the menu at a fixed spot; bag runes place it beside their grid
			// cell, clamped to the panel.
			int runeX =  smithBag        == 0 ?               -200 : (smithIdx%6*2-5)*35 +  70;
			int runeY = (smithBag == 0 ) ?                    -100 :       (2-smithIdx/6*2)*35 -  20;

			runeMenu.anchoredPosition = new Vector2( Mathf.Clamp( runeX, -210, 210 ), Mathf.Clamp( runeY, -130,  30 ) );
		} else if ( toSmith.grp != null && toSmith.grp.id == ItemGrp.Id.Special2 ) {
			string msg = "Special armor cannot be upgraded";
			GameManager.ShowMessage( "Special Armor", msg );
		} else if ( toSmith.type.grpId == ItemGrp.Id.Tome ) {
			string msg = "Tomes cannot be improved";
			GameManager.ShowMessage( "Tome", msg );
		} else {
			ShowInfo ( MODE_STARS );
		} //if else
	} //method

	public void ShowInfo ( int mode ) {
		actionMode = mode;		// Could be improve gear, add +, or reduce to dust

		CloseInfo();
		PlayerBags bags = PlayerManager.bags;
		Item item = bags.BagItem( smithBag, smithIdx );
		if ( actionMode == MODE_STARS && item.stars >= 6 ) {
			string msg = "The " + item.GetFullName() + "\nis already the best quality possible.";
			GameManager.ShowMessage( "Best Quality", msg );
			return;
		} //if

		if ( actionMode == MODE_PLUSES && item.pluses >= 50 ) {
			string msg = "The " + item.GetFullName() + "\nis already at the maximum +50.";
			GameManager.ShowMessage( "Best Plus", msg );
			return;
		} //if

		if (infoBox == null) {
			infoBox = Instantiate(infoBoxPrefab);
			infoBox.transform.SetParent(transform, false);
		} //if

		RectTransform	RT = (RectTransform)infoBox.transform;
		// Items in the right four columns open the box to the left so it stays on screen.
		int side = smithBag != 0 && smithIdx%6 >= 2 ? 1 : 0;
		RT.pivot = new Vector2(side == 0 ? 0f : 1f, 0.5f);
		RT.anchoredPosition = new Vector2(side == 0 ? 20 : -20, 0);
		switch ( actionMode ) {
			case MODE_STARS :
				infoBox.ShowItem( item, EquipLocn.NONE, item, null, "Improve", ItemInfoBox.Mode.ImproveStar );
				break;
			case MODE_PLUSES :
				infoBox.ShowItem( item, EquipLocn.NONE, item, null, "Add +1", ItemInfoBox.Mode.ImprovePlus );
				break;
			case MODE_REDUCE :
				infoBox.ShowItem( item, EquipLocn.NONE, item, null, "Reduce", ItemInfoBox.Mode.Reduce );
				break;
		} //switch
	} //method

	public void ActionInfo() {
		// check whether the item is improvable, then calculate the coins

		PlayerBags bags = PlayerManager.bags;
		Item item = bags.BagItem( smithBag, smithIdx );
		bool improve = actionMode != MODE_REDUCE;
		// Discount is a multiplier; e.g. a 0.1 buff gives 0.9 of the price.
		float discount = 1F - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);

		if ( actionMode == MODE_STARS ) {
			actionCoins = item.GetPrice( discount, Item.PriceType.ImproveStar );
		} //if
		else if ( actionMode == MODE_PLUSES ) {
			actionCoins = item.GetPrice( discount, Item.PriceType.ImprovePlus );
		} //if
		else {
			actionCoins = item.GetPrice( discount, Item.PriceType.Sell );
		} //if else

		if (improve) {
			float itemSaving= AbilityInfo.CalcBuff(item.IsRune() ? AbilityInfo.Buff.LessUpgradeDust : AbilityInfo.Buff.LessUpgradeCoins);
			// Saving applies to improvements only, never to reduce value.
			actionCoins = (long) Mathf.Round(actionCoins * (1.0f-itemSaving));
		} //if

		if ( item.IsRune() ) {
			if ( improve && actionCoins > PlayerManager.dust ) {
				string msg = "You do not have enough\nrune dust to " +
					(actionMode == MODE_PLUSES ? "add +1 to" : "improve") + " this item.";
				GameManager.ShowMessage( "Not Enough Rune Dust", msg );
				return;
			} //if
		} //if
		else {
			if ( improve && actionCoins > PlayerManager.coins ) {
				string msg = "You do not have enough\ngold coins to improve this item.";
				GameManager.ShowMessage( "Not Enough Gold", msg );
				return;
			} //if

			if ( actionMode == MODE_STARS ) {
				ItemManager.ImproveShards shards = GameManager.im.GetImproveShards( item );
				// A zero shard count means this upgrade needs no shards.
				if ( shards.numShards > 0 && shards.numShards > PlayerManager.shards[shards.shardIdx] ) {
					string shard = TreasureManager.shardNames[shards.shardIdx] + "s";
					string msg = "You do not have enough\n" + shard.ToLower() + " to improve this item.";
					GameManager.ShowMessage( "Not Enough " + shard, msg );
					return;
				} //if
			} //if
		} //if else

		if ( item.IsRune() ) {
			string msgTitle = improve ? "Improve Rune" : "Reduce Rune";
			string msgText  = (actionMode == MODE_PLUSES ? "Add +1 to " : improve ? "Improve " : "Reduce " ) +
			                  item.GetFullName() +
			                  (improve ? "\nfor " : "\nto ") +
			                  Currency.Format( Currency.Id.dust, actionCoins, "#003366") +
			                  " ?"
			;
			MessageBoxController MessageBox = GameManager.ShowMessage( msgTitle, msgText );
			MessageBox.AddButton( "Yes", "ActionRune" );
			MessageBox.SetClose ( "No" );
		} //if
		else {
			ItemManager.ImproveShards improveShards = GameManager.im.GetImproveShards( item );
			string shardText = string.Empty;
			if ( improveShards.numShards > 0 ) {
				shardText = " and " + Currency.Format( Currency.Id.small + improveShards.shardIdx, improveShards.numShards, shardColors[improveShards.shardIdx] );
			} //if
			string msgText  = "Improve " +
			                  item.GetFullName() +
			                  "\nfor " +
			                  Currency.Format( Currency.Id.coin, actionCoins ) +
			                  shardText +
			                  " ?"
			;
			MessageBoxController MessageBox = GameManager.ShowMessage( "Improve Item", msgText );
			MessageBox.AddButton( "Yes", "ActionItem" );
			MessageBox.SetClose ( "No" );
		} //if else
	} //method
	//-------------------------------------------------

	public void ActionRune() {
		PlayerBags bags = PlayerManager.bags;
		Item item = bags.BagItem( smithBag, smithIdx );
		switch ( actionMode ) {
		case MODE_STARS :  
			item.stars++;
			item.UpdateValues();
			// Runes are paid in dust, not coins.
			PlayerManager.dust -= actionCoins;
			QuestManager.UpdateQuests( QuestManager.Type.UpgradeRune, 1 );
			AchManager.AddTrophyGain( AchManager.TrophyType.RuneCraft, 1 );
			GameManager.SaveNow();
			GameManager.sm.PlaySound( SoundManager.Sound.RuneUpgrade );
			break;
		case MODE_PLUSES :  
			item.pluses++;
			item.UpdateValues();
			PlayerManager.dust -= actionCoins;
			QuestManager.UpdateQuests( QuestManager.Type.UpgradeRune, 1 );
			AchManager.AddTrophyGain( AchManager.TrophyType.RuneCraft, 1 );
			GameManager.SaveNow();
			GameManager.sm.PlaySound( SoundManager.Sound.RuneUpgrade );
			break;
		case MODE_REDUCE :
			// Reducing a rune sells it, which is what yields the dust shown in the prompt.
			PlayerManager.SellItem( smithBag, smithIdx );
			QuestManager.UpdateQuests( QuestManager.Type.ReduceRune, 1 );
			break;
		} //switch

		RefreshInv();
	} //method

	//
	// ActionItem() - upgrade a weapon by 1 star, using coins, saves the game
	//
	public void ActionItem() {
		PlayerBags bags = PlayerManager.bags;
		Item item = bags.BagItem( smithBag, smithIdx );
		// Read the shard cost before stars rises, since it depends on the current item.
		ItemManager.ImproveShards shards = GameManager.im.GetImproveShards( item );

		// upgrading item to the amount of star
		item.stars++;
		item.UpdateValues();

		// reduce coins balance when done
		PlayerManager.coins -= actionCoins;

		// reduce shards amount used as a price to upgrade too
		if ( shards.numShards > 0 ) {
			PlayerManager.shards[shards.shardIdx] -= shards.numShards;
		} //if

		// record upgrading action into quest manager
		QuestManager.UpdateQuests( QuestManager.Type.UpgradeItem, 1 );
		AchManager.AddTrophyGain( AchManager.TrophyType.Blacksmith, 1 );

		// do auto-saving and play upgrade sound
		GameManager.SaveNow();
		GameManager.sm.PlaySound( SoundManager.Sound.SmithAnvil );

		RefreshInv();
	} //method

	//-------------------------------------------------
	//
	// CloseInfo() - removes all active menus from display
	//
	public void CloseInfo() {
		runeMenu.gameObject.SetActive(false);
		this.exchanger.SetActive(false);
		if (infoBox != null && infoBox.IsShowing()){
			infoBox.HideItem();
		} //if

		if ( compareBox != null && compareBox.IsShowing()){
			compareBox.HideItem();
		} //if
	} //method
	//-------------------------------------------------

	public void CompareInfo() {
		if(compareBox == null){
			compareBox = Instantiate(infoBoxPrefab);
			compareBox.transform.SetParent(transform, false);
		}

		// if clicking on the same item for a second time,
		// it will hide the info
		if (compareBox.IsShowing()){
			compareBox.HideItem();
			return;
		}

		RectTransform RT1 = (RectTransform)infoBox.transform;
		RectTransform RT2 = (RectTransform)compareBox.transform;
		// The compare box mirrors the info box across the center.
		RT2.pivot = Vector2.one - RT1.pivot;
		RT2.anchoredPosition = -RT1.anchoredPosition;

		// bagId - item bag pool, parent should always be 0 for the equipments
		// indexId - the index of the bag pool (0-29), parent always be 0 for the equipments as bags
		PlayerBags bags = PlayerManager.bags;
		Item item = bags.BagItem( smithBag, smithIdx );
		Item	other = null;
		switch ( actionMode ) {
		case MODE_STARS :
			// A preview copy with one more star; the real item is unchanged.
			other = new Item( item.typeId, item.tier, item.stars+1, item.pluses, item.runeAttrs );
			compareBox.ShowItem (other, EquipLocn.NONE, item, null, null, ItemInfoBox.Mode.ImproveCompare);
			break;
		case MODE_PLUSES :
			other = new Item( item.typeId, item.tier, item.stars, item.pluses+1, item.runeAttrs );
			compareBox.ShowItem (other, EquipLocn.NONE, item, null, null, ItemInfoBox.Mode.ImproveCompare);
			break;
		case MODE_REDUCE :
			// compare with the item currently equipped at the same location
			EquipLocn	locn = ( item != null && item.type != null ) ? item.type.locns : EquipLocn.NONE;
			// Negative locations fall back to the main hand.
			if ( locn < 0 ) {
				locn = EquipLocn.MAIN_HAND;
			}
			other = bags.EquippedItem( locn );
			compareBox.ShowItem (other, EquipLocn.NONE, item, null, null, ItemInfoBox.Mode.EquipCompare);
			break;
		}
	} //method

	//
	// CloseMenu() - remove all menus from the display
	//
	public void CloseMenu(){
		CloseInfo();
		if(this.activeMenu != null){
			this.activeMenu.SetActive(false);
		}
		coinBar.SetActive(false);
		dustBar.SetActive(false);
	}

	public void ExitBlacksmith(){
		GameManager.LoadScene("MainTown",true);
	}
}
