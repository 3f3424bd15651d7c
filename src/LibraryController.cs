/*
 * Two MonoBehaviours live here: LibraryController runs a library scene, and LoadGameBtn runs one
 * save-slot button. In the library, the camera's yaw turns by mouse drag with inertia, or in
 * 45-degree steps through ScrollButton. A press released without dragging is a click, and it is
 * raycast onto a book stand or the doors. A clicked stand's TextAsset is parsed into a tree of
 * sections, which ClickSection walks, filling the menu and expanding %GUILD, %STATS and %BEASTS
 * pages from live game data. BeastClicked spawns a display model and lists its level, attack and
 * health. LoadGameBtn reads one slot's PlayerPrefs label, loads that slot, or deletes it locally
 * and in the cloud.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;

public class LibraryController : MonoBehaviour {
	/// <summary>
	/// Degrees per second at which a ScrollButton turn is played out in Update.
	/// </summary>
	const float SCROLL_SPEED = 100f;
	/// <summary>
	/// Lerp factor per second that decays the post-drag spin speed.
	/// </summary>
	const float DRAG_INERTIA = 5f;
	const float MAX_RAY_LENGTH = 20f;

	/// <summary>
	/// One node of a parsed book; parentNum indexes the sections array, or is -1 for a depth-0
	/// section.
	/// </summary>
	public class Section {
		public int depth;
		public string title;
		public string content;
		public int parentNum = -1;
		public List<int> childList;

		/// <summary>
		/// Parses "d Title\ncontent": the first character is the depth digit, the title runs from
		/// the first space to the first newline, and the rest is content. For example "1
		/// Stats\n%STATS..." gives depth 1, title "Stats" and content "%STATS...". A non-digit
		/// first character is clamped into 0..9.
		/// </summary>
		public Section(string str) {
			depth = Mathf.Clamp(str[0] - '0', 0, 9);

			int tn = str.IndexOf(' ');
			// With no space the title starts at index 0, so it includes the depth character.
			if (tn < 0) tn = 0;
			int en = str.IndexOf('\n', tn);
			if (en < 0) en = str.Length;

			title = str.Substring(tn, en - tn).Trim();
			// Content is empty when there is no newline or the newline is the last character.
			content = (en + 1 < str.Length) ? str.Substring(en + 1).Trim() : string.Empty;
		}

		/// <summary>
		/// The list is created on the first child, so a null childList marks a leaf; ClickSection
		/// relies on that.
		/// </summary>
		public void AddChild(int childNum) {
			if (childList == null) childList = new List<int>();
			childList.Add(childNum);
		}
	}

	public GameObject leftScroll;
	public GameObject rightScroll;
	public GameObject exitBtn;
	public Transform[] bookStands;
	public TextAsset[] books;
	public GameObject bookMenu;
	public Image backRibbon;
	public Sprite activeRibbon;
	public Sprite passiveRibbon;
	public Text sectionTitle;
	public RectTransform[] sectionButtons;
	public RectTransform[] beastButtons;
	public Text sectionText;
	public Text beastTitle;
	public Text beastDesc;
	public GameObject beastView;
	public Transform enemyBooth;

	Color normalBtnColor = new Color(1f, 0.8f, 0.6f);
	Color selectBtnColor = new Color(0.8f, 0.4f, 0f);
	/// <summary>
	/// Movement in pixels, on either axis, that turns a press into a drag.
	/// </summary>
	int dragThreshold;
	float mouseDownTime;
	Vector3 mouseDownPos;
	Vector3 cameraDragStart;
	bool dragging;
	float autoDragSpeed;
	/// <summary>
	/// Screen pixels per degree of yaw, used to turn mouse movement into rotation.
	/// </summary>
	float pixelsPerDegree;
	/// <summary>
	/// Degrees still to turn from a ScrollButton request; positive turns toward larger yaw.
	/// </summary>
	float scrollDist;
	int rayMask;
	int bookNum = -1;
	Section[] sections;
	/// <summary>
	/// Index of the section whose children are currently on the section buttons.
	/// </summary>
	int sectionNum;
	GameManager.StageType sceneType;
	int sceneNum;
	GameObject activeMenu;
	/// <summary>
	/// Non-null only while a beast-list page is shown; ClickSection switches to beast buttons on
	/// it.
	/// </summary>
	List<UnitType> beasts;
	EnemyController enemy;

	void Start() {
		UIUtils.AdjustThreshold();
		dragThreshold = 2 * UIUtils.GoodDragThreshold();

		// The screen width between points at x = -1 and x = 1, at depth 3, is treated as 30
		// degrees of view.
		pixelsPerDegree = (Camera.main.WorldToScreenPoint(new Vector3(1f, 0f, 3f)).x - Camera.main.WorldToScreenPoint(new Vector3(-1f, 0f, 3f)).x) / 30f;
		// TurnCameraY takes pitch and roll from this, so only yaw ever changes.
		cameraDragStart = Camera.main.transform.rotation.eulerAngles;

		rayMask = LayerMask.GetMask("Player");

		// Only show the intro tutorial once.
		if (TutorialSystem.IsReady(TutorialSystem.ID.Library)) {
			GameManager.ts.Show(TutorialTextBox.Position.High, "Click on the book stands\nfor additional information.", true).
				AddArrow(bookMenu.transform, true, 180f);
		}

	} // Start

	void Update() {
		// Check if the user dragged the camera to look around.
		if (Input.GetMouseButtonDown(0)) {
			dragging = false;
			autoDragSpeed = 0f;
			mouseDownTime = Time.time;
			// A zero press time makes the rest of this press ignored, so an open menu or side bar
			// blocks both drag and click.
			if (activeMenu != null && activeMenu.activeSelf) {
				mouseDownTime = 0f;
			}
			if (GameManager.sideBar.activeMenu != null) {
				mouseDownTime = 0f;
			}

			mouseDownPos = Input.mousePosition;
			cameraDragStart = Camera.main.transform.rotation.eulerAngles;
		} else if (mouseDownTime > 0f && Input.GetMouseButton(0)) {
			// Move camera to drag angle while moving mouse button.
			Vector3 delta = Input.mousePosition - mouseDownPos;
			// Once the threshold is passed, dragging stays true until the next press, even if the
			// mouse comes back.
			if (Mathf.Abs(delta.x) > dragThreshold || Mathf.Abs(delta.y) > dragThreshold) {
				dragging = true;
			}
			if (dragging) {
				// The yaw is set from the yaw at press time, not added each frame; for example 50
				// px right at 10 px/deg gives the start yaw minus 5 degrees.
				TurnCameraY(cameraDragStart.y - delta.x / pixelsPerDegree);
			}
		} else if (mouseDownTime > 0f && Input.GetMouseButtonUp(0)) {
			Vector3 delta = Input.mousePosition - mouseDownPos;
			if (dragging) {
				// The release speed is the average over the whole press; for example -200 px in
				// 0.5 s at 10 px/deg gives +40 degrees per second.
				autoDragSpeed = -delta.x / (Time.time - mouseDownTime) / pixelsPerDegree;
			} else {
				// Only a release that never became a drag counts as a click.
				CheckClick();
			}
		}

		if (scrollDist != 0f) {
			// Keep scrolling camera to move a specified distance.
			dragging = false;
			autoDragSpeed = 0f;
			float d = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;
			// The last step is clamped so the turn lands exactly; for example 3 degrees left with
			// a frame step of 5 turns just 3.
			if (Mathf.Abs(d) > Mathf.Abs(scrollDist)) d = scrollDist;
			scrollDist -= d;
			TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + d);
		} else if (autoDragSpeed != 0f) {
			// Autoscroll the rotation to slow down after releasing mouse button.
			autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);
			TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + autoDragSpeed * Time.deltaTime);
			// The decay never reaches zero by itself, so speeds under 1 degree per second are
			// stopped.
			if (Mathf.Abs(autoDragSpeed) < 1f) autoDragSpeed = 0f;
		}
	} // Update

	/// <summary>
	/// Snaps to the 45-degree grid. From yaw 100, right gives floor(115/45)*45+45 = 135 (scrollDist
	/// +35), and left gives floor(130/45)*45-45 = 45 (scrollDist -55).
	/// </summary>
	public void ScrollButton(bool right) {
		float angle = Camera.main.transform.rotation.eulerAngles.y;
		float newAngle = right ? 
			Mathf.Floor((angle + 15) / 45f) * 45f + 45 : 
			Mathf.Floor((angle + 30) / 45f) * 45f - 45;
		scrollDist = newAngle - angle;
	} // ScrollButton

	/// <summary>
	/// Any camera turn also hides the tutorial text box.
	/// </summary>
	void TurnCameraY(float angle) {
		GameManager.ts.Hide();
		Camera.main.transform.rotation = Quaternion.Euler(cameraDragStart.x, angle, cameraDragStart.z);
	} // TurnCameraY

	void CheckClick() {
		// Check if the mouse button raycast hit a scroll object.
		Vector2 mouseScreenPos = Input.mousePosition;
		Ray ray = Camera.main.ScreenPointToRay(mouseScreenPos);
		// Only colliders on the Player layer are tested, triggers included.
		if (!Physics.Raycast(ray, out RaycastHit hit, MAX_RAY_LENGTH, rayMask, QueryTriggerInteraction.Collide)) return;
		// A hit behind a UI element is ignored.
		if (UIUtils.MouseIsOverUI()) return;
		// Stands and doors are matched by the parent of the hit collider, not by the collider
		// itself.
		Transform t = hit.collider.transform.parent;

		// Check if the click was on the exit door.
		if (t.name == "DOORS") {
			ExitLibrary();
			return;
		}

		// Check if the click was on a book stand.
		bookNum = -1;
		// bookNum ends as the index of the stand equal to that parent, or -1.
		for (int i = 0; i < bookStands.Length && bookNum < 0; ++i) {
			if (bookStands[i] == t) bookNum = i;
		}
		if (bookNum >= 0) ShowBook();

	} // CheckClick

	/// <summary>
	/// Book stand i faces yaw 45*i - 135, so stand 0 turns the camera to -135 degrees.
	/// </summary>
	void ShowBook() {
		// Move camera so whole menu panel is visible.
		TurnCameraY(45f * bookNum - 45f - 90f);

		// Parse the book content into sections for later navigation.
		string book = books[bookNum].text.Replace("\r", string.Empty);
		// Text before the first '+' is ignored; a book with no '+' only turns the camera.
		int n0 = book.IndexOf('+');
		if (n0 < 0) return;

		// Sections start with '+' at the start of a line; the split drops that '+', so each piece
		// starts with its depth digit. For example "+0 A\nx\n+1 B" gives "0 A\nx" and "1 B".
		string[] sectionStrings = book.Substring(n0 + 1).Split(new string[] { "\n+" }, System.StringSplitOptions.RemoveEmptyEntries);
		// parentNums[d] holds the latest section index seen at depth d. A section's parent is the
		// entry for depth-1, so depths 0,1,1,0,1 give parents -1,0,0,-1,3; an unset entry is 0.
		int[] parentNums = new int[10];
		this.sections = new Section[sectionStrings.Length];
		for (int i = 0; i < sectionStrings.Length; ++i) {
			Section section = new Section(sectionStrings[i]);
			if (section.depth > 0) {
				section.parentNum = parentNums[section.depth - 1];
				sections[section.parentNum].AddChild(i);
			}
			sections[i] = section;
			parentNums[section.depth] = i;
		}
		// Navigation restarts at the root, so ClickSection(0) shows section 0.
		sectionNum = 0;

		// Overwrite some text in the section with dynamic content.
		ClickSection(0);

		// Crate the menu so it is visible.
		bookMenu.SetActive(true);
		activeMenu = bookMenu;
	} // ShowBook

	/// <summary>
	/// A buttonNum above 0 picks child buttonNum-1 of the current section. 0 is back: from a beast
	/// page it returns to the current section, otherwise to the parent, or to 0 at a root.
	/// </summary>
	public void ClickSection(int buttonNum) {
		Section currentSection = sections[sectionNum];
		int newSectionNum = buttonNum > 0 ? currentSection.childList[buttonNum - 1] : 
			(beasts != null) ? sectionNum : 
			(currentSection.parentNum >= 0) ? currentSection.parentNum : 0;
		// The back ribbon looks active everywhere except the first section.
		backRibbon.sprite = (newSectionNum > 0) ? activeRibbon : passiveRibbon;

		Section section = sections[newSectionNum];

		// The beast state is reset before the content is built; BeastsContent may fill beasts
		// again.
		beasts = null;
		beastTitle.transform.parent.gameObject.SetActive(false);
		enemyBooth.gameObject.SetActive(false);

		// Setup the page content.
		string content = section.content;
		// Each directive handler replaces the whole content; unhandled text passes through
		// unchanged.
		if (content.StartsWith("%GUILD")) content = GuildContent(content);
		if (content.StartsWith("%STATS")) content = StatsContent(content);
		if (content.StartsWith("%BEASTS")) content = BeastsContent(content);
		// A "*" at the start of any line but the first becomes a bullet.
		if (content.Contains("\n*")) content = content.Replace("\n*", "\n•");
		sectionText.text = GameManager.PlatformClickStr(content);

		// Swith the section number if not viewing a section without child options.
		if (section.childList != null) sectionNum = newSectionNum;
		else if (beasts == null) section = sections[sectionNum];
		sectionTitle.text = section.title;

		// Update section buttons.
		if (beasts != null) {
			for (int i = 0; i < sectionButtons.Length; ++i) {
				sectionButtons[i].gameObject.SetActive(false);
			}
			for (int i = 0; i < beastButtons.Length; ++i) {
				if (i >= beasts.Count) {
					beastButtons[i].gameObject.SetActive(false);
					continue;
				}
				EnemyInfo info = EnemyInfo.GetInfo(beasts[i]);
				string abbrev = info.abbrev;
				// Royal dragon buttons use the short generated name instead of the enemy
				// abbreviation.
				if (sceneType == GameManager.StageType.RoyalDragons) abbrev = RoyalName(i, true);
				beastButtons[i].GetChild(0).GetComponent<Image>().color = normalBtnColor;
				beastButtons[i].GetChild(1).GetComponent<Text>().text = abbrev;
				beastButtons[i].GetChild(2).GetComponent<Image>().sprite = EnemyInfo.GetSprite(beasts[i]);
				beastButtons[i].gameObject.SetActive(true);
			}
		} else {
			for (int i = 0; i < beastButtons.Length; ++i) {
				beastButtons[i].gameObject.SetActive(false);
			}
			for (int i = 0; i < sectionButtons.Length; ++i) {
				if (section.childList == null || i >= section.childList.Count) {
					sectionButtons[i].gameObject.SetActive(false);
					continue;
				}
				int n = section.childList[i];
				// Highlights the child just opened, which matters when that child is a leaf.
				sectionButtons[i].GetChild(0).GetComponent<Image>().color = (n == newSectionNum) ? selectBtnColor : normalBtnColor;
				sectionButtons[i].GetChild(1).GetComponent<Text>().text = sections[n].title;
				sectionButtons[i].gameObject.SetActive(true);
			}
		}

	} // ClickSection

	/// <summary>
	/// Expects "%GUILD &lt;Id&gt;" with an exact GuildInfo.Id name; anything else returns the raw
	/// content.
	/// </summary>
	string GuildContent(string content) {
		string[] words = content.Split(' ');
		if (words.Length < 2) return content;
		string cls = words[1].Trim();
		if (!System.Enum.IsDefined(typeof(GuildInfo.Id), cls)) return content;
		GuildInfo.Id id = (GuildInfo.Id)System.Enum.Parse(typeof(GuildInfo.Id), cls);
		GuildInfo info = GuildInfo.GetInfo(id);
		StringBuilder sb = new StringBuilder();
		sb.Append(info.desc);
		sb.Append("\n\nThe ").Append(info.name).Append(" can be promoted to the following ranks after reaching the required level:\n");
		string[] rankNames = info.rankNames;
		for (int i=0; i<rankNames.Length; ++i) {
			// Rank i needs level 30*i with a minimum of 1, so ranks 0..3 show levels 1, 30, 60,
			// 90.
			int level = Mathf.Max(30 * i, 1);
			sb.Append("\n* ").Append(rankNames[i]).Append(" (level ").Append(level).Append(")");
		}
		return sb.ToString();
	} // GuildContent

	/// <summary>
	/// Maps a stat command to a switch case; it is built once and shared by all instances. Three
	/// spell commands share case 7.
	/// </summary>
	static Dictionary<string, int> statSectStats;
	/// <summary>
	/// Lines after the first are "Cmd)text". Lines without ')', or with ')' first, are copied with
	/// %GUILD% replaced by the current guild's name.
	/// </summary>
	string StatsContent(string content) {
		PlayerManager.InitStats();
		UnitStats stats = PlayerManager.GetStats();

		string[] lines = content.Split('\n');
		if (lines.Length < 2) return content;
		StringBuilder sb = new StringBuilder();
		try {
			for (int i=1; i<lines.Length; ++i) {
				string line = lines[i];
				// A newline goes before each output line after the first; "--sb.Length" below
				// removes it again when a stat is hidden.
				if (sb.Length > 0) sb.Append("\n");

				int n = line.IndexOf(')');
				if (n <= 0) {
					sb.Append(line.Replace("%GUILD%", PlayerGuild.current.info.name));
					continue;
				}

				string cmd = line.Substring(0, n);
				string text = line.Substring(n + 1);

				if (statSectStats == null) {
					statSectStats = new Dictionary<string, int>(10);
					statSectStats.Add("ATTRIBS", 0);
					statSectStats.Add("DPS", 1);
					statSectStats.Add("Health", 2);
					statSectStats.Add("Energy", 3);
					statSectStats.Add("EnergyRegen", 4);
					statSectStats.Add("Mana", 5);
					statSectStats.Add("ManaRegen", 6);
					statSectStats.Add("SpellPower", 7);
					statSectStats.Add("MagicCrit", 7);
					statSectStats.Add("LessManaCost", 7);
				}
				if (statSectStats.TryGetValue(cmd, out int cmdNum)) {
					bool handled = true;
					switch (cmdNum) {
						case 0: sb.Append(text.Replace("%X%", "\n" + PlayerGuild.GetAttribSummary())); break;
						case 1: sb.Append(text.Replace("%X%", PlayerManager.GetDpsString())); break;
						case 2: sb.Append(text.Replace("%X%", FormatNum.Format(stats.maxHealth, false))); break;
						case 3: 
							// Energy is shown only for characters with energy and no mana; mana
							// (case 5) is the mirror case.
							if (stats.maxEnergy > 0 && stats.maxMana == 0) {
								sb.Append(text.Replace("%X%", FormatNum.Format(stats.maxEnergy, false)));
							} else --sb.Length;
							break;
						case 4: {
							// Regen is 5% of max energy scaled by the buff; for example 200 max
							// with a 0.5 buff gives 15.
							float energyRegen = stats.maxEnergy * 0.05f * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.EnergyRegen));
							if (energyRegen > 0) {
								sb.Append(text.Replace("%X%", FormatNum.Format(energyRegen, false)));
							} else --sb.Length;
							break;
						}
						case 5: 
							if (stats.maxMana > 0 && stats.maxEnergy == 0) {
								sb.Append(text.Replace("%X%", FormatNum.Format(stats.maxMana, false)));
							} else --sb.Length;
							break;
						case 6: {
							// Mana regen uses 1% of max mana; for example 500 max with no buff
							// gives 5.
							float manaRegen = stats.maxMana * 0.01f * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.ManaRegen));
							if (manaRegen > 0) {
								sb.Append(text.Replace("%X%", FormatNum.Format(manaRegen, false)));
							} else --sb.Length;
							break;
						}
						case 7:
							// Spell stats are hidden without mana; otherwise handled is false and
							// they fall through to buff formatting.
							if (stats.maxMana == 0) --sb.Length;
							else handled = false;
							break;
						default: handled = false; break;
					}
					if (handled) continue;
				}

				// Handle buff formatting.
				AbilityInfo.Buff buff = (AbilityInfo.Buff)System.Enum.Parse(typeof(AbilityInfo.Buff), cmd);
				float buffVal = AbilityInfo.CalcBuff(buff);
				// For a buff value of 0.25: %X% gives 0.25, %P% gives "25%", %P1% gives "125%" and
				// %P2% gives "225%".
				sb.Append(
					text
					.Replace("%X%", FormatNum.Format(buffVal, false))
					.Replace("%P%", FormatNum.Format(buffVal * 100f, false) + "%")
					.Replace("%P1%", Mathf.RoundToInt((buffVal + 1f) * 100f).ToString() + "%")
					.Replace("%P2%", Mathf.RoundToInt((buffVal + 2f) * 100f).ToString() + "%")
				);
			}
		} catch { }

		return sb.ToString();
	} // StatsContent

	/// <summary>
	/// Expects "%BEASTS &lt;StageType&gt; &lt;num&gt;". It sets sceneType and sceneNum, which
	/// BeastClicked and RoyalName read later. An unknown type becomes None and takes the default
	/// branch.
	/// </summary>
	string BeastsContent(string content) {
		string[] words = content.Split(' ');
		if (words.Length < 3) return content;
		string stageTypeName = words[1].Trim();

		sceneType = GameManager.StageType.None;
		if (System.Enum.IsDefined(typeof(GameManager.StageType), stageTypeName)) {
			sceneType = (GameManager.StageType)System.Enum.Parse(typeof(GameManager.StageType), stageTypeName);
		}

		int.TryParse(words[2], out sceneNum);
		// sceneNum must be 1..STAGE_NAMES.Length; otherwise the raw content is returned and beasts
		// stays null.
		if (sceneNum < 1 || sceneNum > GameManager.STAGE_NAMES.Length) return content;

		bool locked = false;
		if (this.beasts == null) this.beasts = new List<UnitType>();
		this.beasts.Clear();
		switch (sceneType) {
			case GameManager.StageType.Tower:
				// Sets the tower selection floor to one past the best floor, capped at
				// MAX_FLOOR_NUM.
				TowerSelController.SetFloor(Mathf.Min((int)AchManager.bestTowerFloor + 1, TowerSelController.MAX_FLOOR_NUM));
				if (GameManager.SceneLocked("TowerSel") || sceneNum > GameManager.stage) locked = true;
				content = GameManager.STAGE_NAMES[sceneNum - 1] + " Floors contain a variety of beasts. Click on the beast buttons to see some details about the normal floor beasts.\n\nFloors may also contain larger and stronger mini-bosses and bosses, as well as smaller and weaker critters.";
				this.beasts.AddRange(EnemyInfo.stageEnemies[sceneNum - 1]);
				break;
			case GameManager.StageType.RoyalDragons:
				if (GameManager.SceneLocked("RoyalDragons")) locked = true;
				content = "The royal dragons are robust beasts with lots of health and take time to defeat. Click on the beast buttons to see some details the royal dragons.\n\nOnce defeated, they will leave an egg that can be hatched to give a hatchling that gives a passive ability.";
				for (int i = 0; i < 8; ++i) {
					// Scene 1 lists dragons 1..8; any higher scene lists dragons 9..16.
					int n = i + 1 + (sceneNum > 1 ? 8 : 0);
					this.beasts.Add(RoyalDragonController.dragons[n - 1].type);
				}
				break;
			default:
				if (sceneNum > (AchManager.DoneStages() + 1)) locked = true;
				content = GameManager.STAGE_NAMES[sceneNum - 1] + " contains a variety of beasts. Click on the beast buttons to see some details about the normal beasts and the final wave boss.\n\nAll waves before the final boss wave will have a mini-boss, which is larger and stronger than the normal beasts.\n\nWaves also have " +
				((sceneNum >= 8) ? "baby dragons and critters" : "little critters") + ", which are weaker than the normal beasts, but can be pests when there are lots of them.";
				this.beasts.AddRange(EnemyInfo.stageEnemies[sceneNum - 1]);
				UnitType[] bosses = EnemyInfo.stageBosses[sceneNum - 1];
				// The last entry is the stage's final boss; BeastClicked treats button
				// beasts.Count as that boss.
				this.beasts.Add(bosses[bosses.Length - 1]);
				break;
		}

		// A locked habitat leaves beasts null, so ClickSection shows section buttons instead of
		// beast buttons.
		if (locked) {
			this.beasts = null;
			content = "No information is currently available as this habitat has not yet been encountered in the game.";
			return content;
		}

		return content;
	} // BeastContent

	/// <summary>
	/// num is the 1-based beast button number.
	/// </summary>
	public void BeastClicked(int num) {
		// Get the beast prototype.
		UnitType type = beasts[num - 1];
		EnemyInfo info = EnemyInfo.GetInfo(type);

		// Highlight the button number.
		for (int i=0; i<beastButtons.Length; ++i) {
			beastButtons[i].GetChild(0).GetComponent<Image>().color = (i == (num - 1)) ? selectBtnColor : normalBtnColor;
		}

		// Destroy previous enemy model.
		if (enemy != null) Destroy(enemy.gameObject);

		// Spawn a copy of the normal enemy for display.
		enemy = EnemyManager.SpawnEnemy(type, enemyBooth.transform.position, enemyBooth.transform.rotation);
		// The model is lowered one unit below the booth position.
		enemy.transform.localPosition += Vector3.down;
		UnitType grpType = EnemyInfo.GetGrp(type);
		// Some groups are rescaled so they fit the booth; other groups keep the spawned scale.
		switch (grpType) {
			case UnitType.GiantBat: { enemy.transform.localScale = 0.8f * Vector3.one; break; }
			case UnitType.Lich: { enemy.transform.localScale = 0.8f * Vector3.one; break; }
			case UnitType.Trent: { enemy.transform.localScale = 0.8f * Vector3.one; break; }
			case UnitType.Beholder: { enemy.transform.localScale = 0.8f * Vector3.one; break; }
			case UnitType.EarthDullahan: { enemy.transform.localScale = 0.8f * Vector3.one; break; }
			case UnitType.Yeti: { enemy.transform.localScale = 0.9f * Vector3.one; break; }
			case UnitType.NightSinger: { enemy.transform.localScale = 0.9f * Vector3.one; break; }
			case UnitType.GiantFrog: { enemy.transform.localScale = 1.2f * Vector3.one; break; }
		}
		enemyBooth.gameObject.SetActive(true);

		string label = info.label;
		// An empty or null description falls back to a stock sentence.
		string desc = (enemy.description != null && enemy.description.Length > 0) ? enemy.description : "There is little known about this mysterious creature.";
		int lvl = info.level;
		int lvl2 = -1;

		long minAtk = enemy.stats.attacks[0].minDamage;
		long maxAtk = enemy.stats.attacks[0].maxDamage;
		long health = enemy.stats.maxHealth;
		long health2 = -1;

		switch (sceneType) {
			case GameManager.StageType.Tower:
				label = "Tower " + info.label;
				desc = "The " + label + " is stronger than the normal campaign " + info.label + ". The beasts actual level depends on which floor it is on.";
				int numFloors = (sceneNum <= 7) ? TowerSelController.LOWER_STAGE_WAVES : TowerSelController.HIGHER_STAGE_WAVES;
				// Tower floors are spread linearly over the beast buttons. If a stage started at
				// floor 1 with 10 floors and 5 beasts, button 2 gives floor 1 + round(9*1/4) = 3,
				// so levels run 5*1+50 = 55 to 5*5+50 = 75.
				int startFloor = (sceneNum <= 7) ? ((sceneNum - 1) * TowerSelController.LOWER_STAGE_WAVES + 1) : ((sceneNum - 8) * TowerSelController.HIGHER_STAGE_WAVES + 7 * TowerSelController.LOWER_STAGE_WAVES + 1);
				int floor = startFloor + Mathf.RoundToInt((numFloors - 1) * (num - 1) / (beasts.Count - 1.0f));
				lvl = 5 * Mathf.Clamp(floor - 2, startFloor, startFloor + numFloors - 1) + 50;
				lvl2 = 5 * Mathf.Clamp(floor + 2, startFloor, startFloor + numFloors - 1) + 50;

				UnitStats tstats = new UnitStats(info.build, info.type, lvl, info.attackParams);
				minAtk = tstats.attacks[0].minDamage;
				maxAtk = tstats.attacks[0].maxDamage;
				health = tstats.maxHealth;

				if (lvl2 > 0) {
					tstats = new UnitStats(info.build, info.type, lvl2, info.attackParams);
					// The minimum attack comes from the lower level and the maximum from the upper
					// level.
					maxAtk = tstats.attacks[0].maxDamage;
					health2 = tstats.maxHealth;
				}
				break;
			case GameManager.StageType.RoyalDragons:
				// Dragon n has base level 30 + 10*(n-1), so dragon 9 is 110, and the level shown
				// is doubled to 220.
				int dragNum = num + (sceneNum > 1 ? 8 : 0);
				int dlvl = 30 + 10 * (dragNum - 1);
				UnitStats rstats = new UnitStats(UnitStats.Build.Royal, info.type, dlvl, info.attackParams);
				label = RoyalName(num - 1, false);
				desc = "The " + label + " has a lot of health. Once defeated it will leave a " + RoyalDragonController.dragons[dragNum - 1].name.ToLower() + " dragon egg."; 
				lvl = dlvl * 2;
				minAtk = rstats.attacks[0].minDamage;
				maxAtk = rstats.attacks[0].maxDamage;
				health = rstats.maxHealth;
				break;
			default:
				// The last button is the final boss, whose level is 1.4 times the normal one; for
				// example 50 becomes 70.
				if (num == beasts.Count) lvl = Mathf.RoundToInt(lvl * 1.4f);
				break;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append(desc);
		sb.Append("\n\nNormal Level: ").Append(lvl);
		if (lvl2 > 0) sb.Append(" - ").Append(lvl2);
		sb.Append("\nMain Attack: ").Append(FormatNum.Format(minAtk, false)).Append(" - ").Append(FormatNum.Format(maxAtk, false));
		sb.Append("\nMax Health: ").Append(FormatNum.Format(health, false));
		if (health2 > 0) sb.Append(" - ").Append(FormatNum.Format(health2, false));

		// The section text is cleared so the beast panel takes its place.
		sectionText.text = string.Empty;
		beastTitle.text = label;
		beastDesc.text = sb.ToString();
		beastTitle.transform.parent.gameObject.SetActive(true);
	} // beastClicked

	string RoyalName(int idx, bool abbrev) {
		// Dragon numbers are 1..16. Suffix 2 is used for dragon 7 and dragons 10 and up, 1 for the
		// rest; for example idx 1 in scene 2 gives dragon 10 and "<name> Royal Dragon 2".
		int dragNum = (idx + 1 + ((sceneNum > 1) ? 8 : 0));
		int typeNum = (dragNum == 7 || dragNum >= 10) ? 2 : 1;
		StringBuilder sb = new StringBuilder();
		sb.Append(RoyalDragonController.dragons[dragNum - 1].name);
		if (!abbrev) sb.Append(" Royal Dragon");
		sb.Append(' ').Append(typeNum);
		return sb.ToString();
	} // RoyalName

	/// <summary>
	/// The first close after the intro shows the rotate/exit tutorial, marks it done and schedules
	/// a save.
	/// </summary>
	public void CloseMenu() {
		if (activeMenu != null) activeMenu.SetActive(false);

		// Only show the intro tutorial once.
		if (TutorialSystem.IsReady(TutorialSystem.ID.Library)) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, 
				"Click on the rotate arrows to see\nmore books of information.\n\nWhen done, click on the exit.", true).
				AddArrow(leftScroll.transform, false, 90f).
				AddArrow(rightScroll.transform, false, -90f).
				AddArrow(exitBtn.transform, false, -45f);
			TutorialSystem.SetDone(TutorialSystem.ID.Library);
			GameManager.SaveSoon(60f);
		}
	} // CloseMenu

	public void ExitLibrary() {
		GameManager.LoadScene("MainTown", true);
	} // ExitLibrary
} // LibraryController


public class LoadGameBtn : MonoBehaviour {
	public Text title;
	public Image icon;
	public Text footer;
	public GameObject trash;

	int storeNum;
	bool savedGame;

	/// <summary>
	/// Keys "S" and "L" are combined with the slot number. Without a save key the button's texts
	/// are left unchanged.
	/// </summary>
	public void SetLabel(int sn) {
		storeNum = sn;
		string saveKey = GameManager.MakeKey("S", storeNum);
		savedGame = PlayerPrefs.HasKey(saveKey);
		if (savedGame) {
			string labelKey = GameManager.MakeKey("L", storeNum);
			string labelData = PlayerPrefs.GetString(labelKey, "???");
			SetLabel(labelData);
		}
	}
	/// <summary>
	/// The CSV items are guild id, rank, level, save time in Unix seconds, and an optional total
	/// level at index 6. Too few items throws, the exception is printed, and texts already set
	/// stay.
	/// </summary>
	public void SetLabel(string labelData) {
		try {
			// Parse label as comma separated values.
			string[] items = labelData.Split(',');

			// Update the guild rank and level button text.
			int.TryParse(items[0], out int guildNum);
			// The guild id is clamped to 1..14 and the rank to 1..5, so corrupt labels still map
			// to a defined guild and rank.
			guildNum = Mathf.Clamp(guildNum, 1, 14);
			GuildInfo info = GuildInfo.GetInfo((GuildInfo.Id)guildNum);
			int.TryParse(items[1], out int rank);
			rank = Mathf.Clamp(rank, 1, GuildInfo.MAX_RANK);
			string rankName = info.RankName(rank);
			title.text = rankName + "\nLevel " + items[2];

			// Update the guild icon.
			icon.sprite = GameManager.pm.guildSprites[guildNum-1];
			icon.gameObject.SetActive(true);

			// Get level string.
			string levelStr = string.Empty;
			if (items.Length >= 7 && items[6].Length > 0) {
				int.TryParse(items[6], out int totalLevel);
				levelStr = "Total " + totalLevel + ((totalLevel != 1) ? " levels" : " level") + "\n";
			}

			// Set footer with levels and age.
			footer.text = levelStr + GetAge(items[3]);
		} catch (System.Exception ex) {
			print("Exception: " + ex);
		}
	}

	/// <summary>
	/// The slot keys must be set before Load so that the chosen slot is read.
	/// </summary>
	public void LoadGame() {
		if (GameManager.inst == null) return;
		GameManager.storeDataKey = GameManager.MakeKey("S", storeNum);
		GameManager.storeLabelKey = GameManager.MakeKey("L", storeNum);
		GameManager.Load();
		GameManager.LoadScene("MainTown", true);
	} // LoadGame

	/// <summary>
	/// Integer division truncates: 239 minutes gives h = 3, so "3 hours ago", and 47 hours gives d
	/// = 1, so "47 hours ago". An unparsable stamp gives an empty string.
	/// </summary>
	string GetAge(string saveStr) {
		if (!long.TryParse(saveStr, out long saveStamp)) return string.Empty;
		long t = UnixTime.CurrentTimeSecs();

		long m = (t - saveStamp) / 60;
		long h = m / 60;
		long d = h / 24;
		if (d >= 2) return d + " days ago";
		if (h >= 2) return h + " hours ago";
		if (m >= 2) return m + " minutes ago";
		if (m >= 1) return "1 minute ago";
		return "few seconds ago";
	} // GetAge

	/// <summary>
	/// Only a slot holding a save can show the delete button.
	/// </summary>
	public void ToggleTrash() {
		if (savedGame) {
			trash.SetActive(!trash.activeSelf);
		}
	} // ToggleTrash

	public void TrashClicked() {
		// The Yes button is given this object and the method name TrashGame.
		MessageBoxController msg = GameManager.ShowMessage("Delete Game?", "Do you really wish to\ndelete this saved game?");
		msg.SetMsgObj(gameObject);
		msg.AddButton("Yes", "TrashGame", false);
		msg.SetClose("No");
	} // TrashClicked

	/// <summary>
	/// Both keys are deleted locally and in the cloud, then the button is reset to the "New Game"
	/// state.
	/// </summary>
	public void TrashGame() {
		string saveKey = GameManager.MakeKey("S", storeNum);
		string labelKey = GameManager.MakeKey("L", storeNum);

		PlayerPrefs.DeleteKey(saveKey);
		PlayerPrefs.DeleteKey(labelKey);
		PlayerPrefs.Save();

		List<string> keyList = new List<string> { saveKey, labelKey };
		CloudManager.CloudDelete(keyList);

		title.text = "New Game";
		icon.gameObject.SetActive(false);
		footer.text = string.Empty;
		savedGame = false;

		trash.SetActive(false);
	} // TrashGame

} // LoadGameBtn
