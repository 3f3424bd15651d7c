using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The bar of menu buttons at the side of the town scenes. Its buttons call ShowMenu with a Menu
/// value, and its children QuestButton, EquipButton, AbilityButton, ShopButton, LeaderButton and
/// SettingsButton are where tutorial arrows point. The quest list is a panel of the bar; the other
/// menus are prefabs that destroy themselves on closing, and the scene then gets
/// SideBarMenuClose.
/// </summary>
public class SideBarController : MonoBehaviour {
	public enum Menu { Quests=0, Equip=1, Abilities=2, Purchase=3, Leaders=4, Settings=5 };

	public InvMenuController equipPrefab;
	public AbilityMenuController abilityPrefab;
	public PurchaseMenu purchasePrefab;
	public LeaderMenuController leaderPrefab;
	public RectTransform settingsPrefab;
	public GameObject questMenu;
	public Text[] questTexts;		// one per quest slot (3)
	public Button[] questButtons;	// one per quest slot, each with a child Text; calls QuestClicked(1..3)
	public GameObject questFlag;	// shown on the quest button while a quest is complete

	[HideInInspector]
	public Component activeMenu = null;
	private bool menuOpen = false;

	void Awake() {
		GameManager.sideBar = this;
	}

	void Start() {
		CheckTutorial();
	}

	void Update() {
		// A destroyed menu compares equal to null.
		if (menuOpen && activeMenu == null) {
			menuOpen = false;
			activeMenu = null;
			CheckTutorial();
			foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) {
				root.BroadcastMessage("SideBarMenuClose", SendMessageOptions.DontRequireReceiver);
			}
		}
		questFlag.SetActive(QuestManager.DoneQuest());
	}

	public void ShowMenu(int num) {
		// One menu at a time; the quest button also closes the quest list.
		if (activeMenu != null) {
			if (num == (int)Menu.Quests && activeMenu == questMenu.transform) {
				CloseQuests();
			}
			return;
		}

		GameManager.ts.Hide();
		switch ((Menu)num) {
			case Menu.Quests:
				ShowQuests();
				break;
			case Menu.Equip:
				activeMenu = Instantiate(equipPrefab);
				break;
			case Menu.Abilities:
				activeMenu = Instantiate(abilityPrefab);
				break;
			case Menu.Purchase:
				activeMenu = Instantiate(purchasePrefab);
				break;
			case Menu.Leaders:
				activeMenu = Instantiate(leaderPrefab);
				break;
			case Menu.Settings:
				activeMenu = Instantiate(settingsPrefab);
				break;
		}
		menuOpen = activeMenu != null;
	}

	/// <summary>
	/// Hints for the tutorial steps taken from the side bar. Scenes call it once their own steps
	/// are done.
	/// </summary>
	public void CheckTutorial() {
		if (TutorialSystem.IsReady(TutorialSystem.ID.QuestView)) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the quest icon\nto see your quests.")
				.AddArrow(transform.Find("QuestButton"), true, 90);
		} else if (TutorialSystem.IsReady(TutorialSystem.ID.ChangeAbility)) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the abilities icon\nto choose your abilities.")
				.AddArrow(transform.Find("AbilityButton"), true, 90);
		} else if (TutorialSystem.IsReady(TutorialSystem.ID.QuestDone) && QuestManager.DoneQuest()) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "A quest is complete!\n\nClick the quest icon\nto collect the reward.")
				.AddArrow(transform.Find("QuestButton"), true, 90);
		} else if (TutorialSystem.IsReady(TutorialSystem.ID.EquipView)) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the equipment icon\nto see your equipment.")
				.AddArrow(transform.Find("EquipButton"), true, 90);
		}
	}

	void ShowQuests() {
		QuestManager.PrepareQuests();
		if (TutorialSystem.IsReady(TutorialSystem.ID.QuestView)) {
			TutorialSystem.SetDone(TutorialSystem.ID.QuestView);
			GameManager.SaveSoon();
		}
		UpdateQuests();
		questMenu.SetActive(true);
		activeMenu = questMenu.transform;
	}

	public void CloseQuests() {
		questMenu.SetActive(false);
		activeMenu = null;
	}

	void UpdateQuests() {
		long now = UnixTime.CurrentTimeSecs();
		for (int i = 0; i < QuestManager.quests.Length; i++) {
			QuestManager.Quest quest = QuestManager.GetQuest(i + 1);
			GameObject button = questButtons[i].gameObject;
			if (quest == null) {
				questTexts[i].text = string.Empty;
				button.SetActive(false);
				continue;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(quest.GetLabel());
			if (quest.isNew) {
				sb.Append(" (new)");
			}
			sb.Append('\n').Append(quest.GetDesc());
			sb.Append("\nProgress: ").Append(quest.progress).Append(" of ").Append(quest.goal);
			sb.Append("\nReward:");
			quest.GetReward().AppendDesc(sb);
			questTexts[i].text = sb.ToString();

			// A complete quest is collected; an unfinished one may be discarded once its discard
			// time has passed (never during the tutorial, when that time is -1).
			bool done = quest.progress >= quest.goal;
			long discardTime = quest.GetDiscardTime();
			button.SetActive(done || (discardTime >= 0 && now >= discardTime));
			button.GetComponentInChildren<Text>(true).text = done ? "Collect" : "Discard";
		}
	}

	public void QuestClicked(int num) {
		QuestManager.Quest quest = QuestManager.GetQuest(num);
		if (quest == null) {
			return;
		}
		if (quest.progress >= quest.goal) {
			CollectReward(quest.GetReward());
			// Done before the quest is replaced, so the slot gets a normal quest.
			if (!TutorialSystem.IsDone(TutorialSystem.ID.QuestDone)) {
				TutorialSystem.SetDone(TutorialSystem.ID.QuestDone);
				GameManager.ts.Hide();
			}
		} else {
			long discardTime = quest.GetDiscardTime();
			if (discardTime < 0 || UnixTime.CurrentTimeSecs() < discardTime) {
				return;
			}
		}
		QuestManager.ReplaceQuest(num);
		GameManager.SaveNow();
		UpdateQuests();
	}

	// XP and coins are paid with the wave buffs, as the reward text shows them.
	void CollectReward(QuestManager.Reward reward) {
		StringBuilder sb = new StringBuilder("You have received:\n");
		reward.AppendDesc(sb);
		PlayerGuild.guildPoints += reward.points;
		PlayerManager.coins += (long)Mathf.Ceil(reward.coins * (1f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveCoins)));
		PlayerManager.gems += reward.gems;
		PlayerManager.dust += reward.dust;
		PlayerManager.shards[0] += reward.shard1;
		PlayerManager.shards[1] += reward.shard2;
		if (reward.xp > 0) {
			PlayerGuild.AddXp((long)Mathf.Ceil(reward.xp * (1f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveExp))));
		}
		GameManager.sm.PlaySound(SoundManager.Sound.QuestCollect);
		GameManager.ShowMessage("Quest Reward", sb.ToString());
	}
}
