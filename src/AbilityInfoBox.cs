/*
 * Runs an ability info popup that fades and scales in and out, and builds its rich-text source
 * line and description, with each requirement colored green when met and red when not. ShowAbility
 * and ShowRoyalAbility fill the fields, set open and activate the object. HideAbility only clears
 * open, and Update then animates alpha down and deactivates the object at zero. Update measures
 * time with realtimeSinceStartup, so the animation does not depend on Time.timeScale. The close
 * and action buttons pass their clicks up the hierarchy by message name instead of holding a
 * reference to a handler.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class AbilityInfoBox : MonoBehaviour {

    public Text title;
    public Image icon;
    public Text source;
    public Text desc;
    public Text actionText;
    /// <summary>
    /// Fetched in Start, so a CanvasGroup must sit on the same GameObject.
    /// </summary>
    CanvasGroup canvasGroup;
    bool open;
    /// <summary>
    /// Animation progress from 0 to 1, shared by the fade, the scale and the raycast gate.
    /// </summary>
    float alpha;
    float lastRealTime;

    void Start() {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = alpha;
        canvasGroup.blocksRaycasts = false;
        lastRealTime = Time.realtimeSinceStartup;
    }

    void OnEnable() {
        // Resetting here keeps the first delta after reactivation from covering the whole time
        // spent disabled, which would otherwise snap the box fully open.
        lastRealTime = Time.realtimeSinceStartup;
    }

    void Update() {
        float now = Time.realtimeSinceStartup;
        float delta = now - lastRealTime;
        lastRealTime = now;

        if (open && alpha == 1f) {
            return;
        }
        // At 5 per second a full fade takes 0.2 s; a 0.016 s frame moves alpha by 0.08.
        alpha = Mathf.Clamp01(alpha + delta * (open ? 5 : -5));
        // Width follows alpha while height runs from 0.5 to 1, so alpha 0.5 gives a scale of (0.5,
        // 0.75).
        canvasGroup.transform.localScale = new Vector3(alpha, (1f+alpha)/2f, 0f);
        canvasGroup.alpha = alpha;
        // Clicks are blocked until the box is fully opaque, so a half-faded box catches none.
        canvasGroup.blocksRaycasts = alpha == 1f;
        if (!open && alpha == 0f) {
            // Deactivating stops Update; the Show methods activate the object again.
            canvasGroup.gameObject.SetActive(false);
        }
    }

    public bool IsShowing() {
        return open;
    }

    public void ShowAbility(GuildInfo.Id guildId, int abilityLevel, AbilityInfo info, string actionLabel = null) {
        open = true;
        // Needed because Update deactivates the box once it has faded out; OnEnable then resets
        // the clock.
        gameObject.SetActive(true);
        title.text = info.label;
        icon.sprite = GameManager.am.GetSprite(guildId, abilityLevel);
        source.text = GetSourceText(guildId,abilityLevel);
        desc.text = GetFullDesc(false, guildId, abilityLevel, info);
        // The action button is the parent of actionText and is hidden when no label is given.
        if (actionLabel != null) {
            actionText.text = actionLabel;
            actionText.transform.parent.gameObject.SetActive(true);
        } else {
            actionText.transform.parent.gameObject.SetActive(false);
        }
    }

    public void ShowRoyalAbility(int drgNum, AbilityInfo info) {
        open = true;
        gameObject.SetActive(true);
        title.text = info.label;
        icon.sprite = GameManager.am.GetRoyalSprite(drgNum);
        source.text = "From egg of defeated\n" + HatchlingParent(info.label);
        // The dragon number is passed as the ability level; the royal branch of GetFullDesc
        // compares it with the hatched count.
        desc.text = GetFullDesc(true, GuildInfo.Id.None, drgNum, info);
        actionText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Assumes at least three space-separated words, with the dragon's number third. Fewer words
    /// throw IndexOutOfRange.
    /// </summary>
    string HatchlingParent(string hatchling) {
        // eg. "Green Dragon 1 Hatchling" => "Green Royal Dragon 1"
        string[] parts = hatchling.Split(' ');
        return parts[0] + " Royal Dragon " + parts[2];
    }

    public string GetSourceText(GuildInfo.Id guildId, int abilityLevel) {
        GuildInfo info = GuildInfo.GetInfo(guildId);
        StringBuilder sb = new StringBuilder();
        sb.Append(info.name).Append(" guild\nat ");
        // A non-negative entry is a guild level, and a negative one is a negated rank index, so -2
        // is shown as RankName(2).
        int levelReq = AbilityManager.levelReq[abilityLevel];
        if (levelReq >= 0) {
            sb.Append("level ").Append(levelReq);
        } else {
            sb.Append("rank ").Append(info.RankName(-levelReq));
        }
        return sb.ToString();
    }

    public string GetFullDesc(bool royal, GuildInfo.Id guildId, int abilityLevel, AbilityInfo info) {
        StringBuilder sb = new StringBuilder();
        // Sections are appended in order: base text, cost, cooldown, duration, requirements, then
        // required items.
        sb.Append(info.FullDesc());

        if (info.cost > 0) {
            sb.Append("\n\n• ").Append(info.costType).Append(" cost: ").Append(info.cost);
            // A reduced effective cost shows the saving, so cost 20 with CalcCost 15 reads "cost:
            // 20 (-5)".
            if (info.CalcCost() < info.cost) {
                sb.Append(" (-").Append(info.cost - info.CalcCost()).Append(")");
            }
        }
        if (info.cooldown > 0) {
            sb.Append("\n• Cooldown: ").Append(info.cooldown).Append("s");
            if (info.CalcCooldown() < info.cooldown) {
                sb.Append(" (-").Append(info.cooldown - info.CalcCooldown()).Append("s)");
            }
        }
        if (info.duration > 0) {
            sb.Append("\n• Duration: ").Append(info.duration).Append("s");
        }

        // Abilities with no cost type are described as gained, and the others as used.
        sb.Append("\n\n<i><color=#cc9933>Requirements to ").Append(info.costType == AbilityInfo.CostType.None ? "gain" : "use").Append(":</color></i>");
        if (royal) {
            // Green once the hatched count reaches this dragon's number.
            sb.Append("\n<color=").Append(RoyalDragonController.hatched >= abilityLevel ? "#00cc00" : "#ff3333").Append(">");
            sb.Append("Defeat the ").Append(HatchlingParent(info.label)).Append(",\nthen collect and hatch its egg.</color>");
        } else {
            if (guildId == GuildInfo.Id.None) {
                sb.Append("\n• <color=#00cc00>Any guild</color>");
            } else {
                int levelReq = AbilityManager.levelReq[abilityLevel];
                sb.Append("\n• <color=").Append(AbilityManager.HaveLevel(guildId, abilityLevel) ? "#00cc00" : "#ff3333").Append(">");
                sb.Append(GuildInfo.GetInfo(guildId).name);
                if (levelReq >= 0) {
                    sb.Append(" guild level ").Append(levelReq);
                } else {
                    sb.Append(" rank ").Append(GuildInfo.GetInfo(guildId).RankName(-levelReq));
                }
                sb.Append("</color>");
                // Non-shared abilities need the player's current guild to be the owning guild,
                // while shared abilities that have a cost need the current guild to have that
                // resource instead.
                if (!info.shared) {
                    sb.Append("\n• <color=").Append(guildId == PlayerGuild.current.info.id ? "#00cc00" : "#ff3333").Append(">");
                    sb.Append("Current guild is ").Append(GuildInfo.GetInfo(guildId).name).Append("</color>");
                } else if (info.costType != AbilityInfo.CostType.None) {
                    sb.Append("\n• <color=").Append(AbilityManager.HaveResource(info) ? "#00cc00" : "#ff3333").Append(">");
                    sb.Append("Current guild has ").Append(info.costType).Append(" resource</color>");
                }
            }
        }
        if (info.reqItems != ItemGrp.Id.None) {
            sb.Append("\n• <color=").Append(AbilityManager.HaveItem(info) ? "#00cc00" : "#ff3333").Append(">");
            // The Shield group is listed as off-hand and every other group as main hand.
            sb.Append(info.reqItems == ItemGrp.Id.Shield ? "Off-hand: " : "Main hand: ").Append(info.ReqItemList()).Append("</color>");
        }
        return sb.ToString();
    }

    public void HideAbility() {
        // Only clears the flag; Update fades the box out and then deactivates it.
        open = false;
    }

    public void CloseClicked() {
        // DontRequireReceiver means no error is raised when no ancestor handles the message.
        SendMessageUpwards("CloseInfo", SendMessageOptions.DontRequireReceiver);
    }

    public void ActionClicked() {
        SendMessageUpwards("ActionInfo", SendMessageOptions.DontRequireReceiver);
    }
}
