using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// Controller script for a guild selection panel.
// Clicking it moves to the guild's main screen (which varies based on player membership)
public class GuildHallSummary : MonoBehaviour, IPointerClickHandler {
	public Image background;
	public Image icon;
	public Text guildName;
	public Text status;

	private GuildInfo.Id guildId;
	
	// Initialize the controller and UI based on the selected guild
	public void Init (GuildInfo.Id id) {
		// Record the ID
		guildId = id;
		// Membership is judged by guild.level > 0; a level of zero or less means the player has
		// not joined and gets the eligibility check instead.
		PlayerGuild guild = PlayerGuild.GetGuild (guildId);
		
		// Set the icon image from a list
		icon.sprite = GameManager.pm.guildSprites [(int)guildId - 1];
		// Set the guild name from the static info
		guildName.text = guild.info.name;

		if (guild.level > 0) {
			// For guilds the player is a member of, color the background green for the player's current guild, blue otherwise
			if (guild == PlayerGuild.current) {
				background.color = new Color (0.8f, 1.0f, 0.8f);
				guildName.color = new Color (0.0f, 0.2f, 0.0f);
			} else {
				background.color = new Color (0.8f, 0.8f, 1.0f);
				guildName.color = new Color (0.0f, 0.0f, 0.4f);
			}
			
			// Show the player's level and rank in the guild
			status.text = "Level " + guild.level + " " + guild.info.RankName(guild.rank);
			status.color = Color.black;
		} else {
			// First check if the player meets requirements to join this guild
			bool reqMet = true;
			if (guild.info.requires != null) {
				// Every required guild must reach its required rank; one shortfall marks the guild
				// unavailable, and a null list means no requirements.
				foreach (GuildInfo.Id reqId in guild.info.requires) {
					PlayerGuild reqGuild = PlayerGuild.GetGuild (reqId);
					int reqRank = guild.info.ReqRank (reqGuild.info);
					if (reqGuild.rank < reqRank) {
						reqMet = false;
					}
				}
			}
			
			if (reqMet) {
				// For available guilds, use a white background with black text
				background.color = Color.white;
				guildName.color = Color.black;
				status.text = "Available to join";
				status.color = Color.black;
			} else {
				// For unavailable guilds, color the background pale red with dark red text
				background.color = new Color (1.0f, 0.8f, 0.8f);
				guildName.color = Color.black;
				status.text = "Requirements not met";
				status.color = new Color (0.4f, 0.0f, 0.0f);
			}
		}
	}
	
	// Respond to clicking the panel by moving to the selected guild's main display
	public void OnPointerClick (PointerEventData data) {
		// The id is sent as an int so a parent's GotoGuild(int) can receive it; with no receiver
		// the click is silently ignored.
		SendMessageUpwards ("GotoGuild", (int)guildId, SendMessageOptions.DontRequireReceiver);
	}
}
