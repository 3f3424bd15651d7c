using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rotates the main camera around a circular trophy room by drag, inertia or scroll buttons, and
/// opens a details menu when a trophy stand is clicked.
/// </summary>
public class TrophyRoomController : MonoBehaviour
{
	private const float SCROLL_SPEED = 100f; // Degrees per second that a scroll button moves
	private const float DRAG_INERTIA = 5f; // Slow down rate after a drag

	public GameObject leftScroll;
	public GameObject rightScroll;
	private int dragThreshold;
	private float mouseDownTime; // Set to enable drag checks
	private Vector3 mouseDownPos; // For drag checks
	private Vector3 cameraDragStart;
	private bool dragging; // Turns true if dragging gets past threshold
	private float autoDragSpeed; // Button release slow down after drag
	private float pixelsPerDegree; // For drag movement
	private float scrollDist; // Active during a scroll button movement
	private int rayMask; // Limits raycasts to Player layer

	private const float MAX_RAY_LENGTH = 20f;

	// Trophy info

	public SwitchController[] trophies;
	public GameObject trophyMenu;
	public Text trophyTitle;
	public Text trophyDesc;
	public Text currBonus;
	public Text nextBonus;
	public GameObject progBar;
	public Image progFill;
	public Text progValue;

	private int trophyNum = -1;
	private GameObject activeMenu;

	// Initialize

	private void Start()
	{
		// Set constants

		UIUtils.AdjustThreshold();
		dragThreshold = UIUtils.GoodDragThreshold() * 2; // Drag needs to be better than normal

		// Measure how far 1 object is horizontally from another across the screen

		Vector3 p0 = Camera.main.WorldToScreenPoint(new Vector3(1f, 0, 3f));
		Vector3 p1 = Camera.main.WorldToScreenPoint(new Vector3(-1f, 0, 3f));
		// Worked example: if the two points at x=1 and x=-1 are 300 pixels apart on screen, one
		// degree of turn maps to 10 pixels of drag.
		pixelsPerDegree = (p0.x - p1.x) / 30f; // 1 degree is 30 pixels on cylinder (roughly)

		// Camera position data

		cameraDragStart = Camera.main.transform.rotation.eulerAngles;

		// Optimize raycast with layer mask

		rayMask = LayerMask.GetMask("Player");

		// Set trophy levels

		for (int i = 0; i < trophies.Length; ++i)
		{
			// Stands and trophy info are matched by index, so the trophies array must follow the
			// same order as AchManager.allTrophyInfo.
			trophies[i].Value = AchManager.allTrophyInfo[i].level;
		}

		// Show tutorial popup

		if (TutorialSystem.IsReady(TutorialSystem.ID.TrophyRoom))
		{
			GameManager.ts.Show(
				TutorialTextBox.Position.High,
				"To see the trophy details,\nclick on the trophy stands.", false);
		}
	}

	// Manage input

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			dragging = false;
			autoDragSpeed = 0f;
			mouseDownTime = Time.time;

			if (activeMenu != null && activeMenu.activeSelf)
			{
				// A zero mouseDownTime disables both the drag and the release branches, so clicks
				// that close an open menu never rotate or select.
				mouseDownTime = 0f;
			}

			if (GameManager.sideBar.activeMenu != null)
			{
				mouseDownTime = 0f;
			}

			mouseDownPos = Input.mousePosition;
			// Drags are measured from this angle and the press position, not accumulated each
			// frame, so the turn tracks the pointer exactly.
			cameraDragStart = Camera.main.transform.rotation.eulerAngles;
		}
		else if (mouseDownTime > 0f && Input.GetMouseButton(0)) // Dragging with mouse held down
		{
			Vector3 dragCheck = Input.mousePosition - mouseDownPos;

			// Check threshold for dragging

			if (Mathf.Abs(dragCheck.x) > dragThreshold || Mathf.Abs(dragCheck.y) > dragThreshold)
			{
				dragging = true;
			}

			if (dragging)
			{
				TurnCameraY(cameraDragStart.y - dragCheck.x / pixelsPerDegree);
			}
		}
		else if (mouseDownTime > 0f && Input.GetMouseButtonUp(0)) // Stop drag
		{
			Vector3 dragCheck = Input.mousePosition - mouseDownPos;

			if (dragging)
			{
				// Release speed in degrees per second is averaged over the whole press; for
				// example 200 pixels over 0.5 s at 10 pixels per degree gives -40.
				autoDragSpeed = -dragCheck.x / (Time.time - mouseDownTime) / pixelsPerDegree;
			}
			else
			{
				CheckClick();
			}
		}

		if (scrollDist != 0f) // Scroll button effect
		{
			dragging = false;
			autoDragSpeed = 0f;

			// A button scroll cancels drag inertia and moves at most SCROLL_SPEED degrees per
			// frame-second, clamped so it lands exactly on the target.
			float scrollStep = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;
			if (Mathf.Abs(scrollStep) > Mathf.Abs(scrollDist))
			{
				scrollStep = scrollDist;
			}

			scrollDist -= scrollStep;

			TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + scrollStep);
		}
		else if (autoDragSpeed != 0f) // Slow down after dragging
		{
			// Lerping toward zero decays the speed exponentially; it snaps to zero below 1 degree
			// per second so the branch stops running.
			autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);

			TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + autoDragSpeed * Time.deltaTime);

			if (Mathf.Abs(autoDragSpeed) < 1f)
			{
				autoDragSpeed = 0f;
			}
		}
	}

	// Turn on move effect with button

	public void ScrollButton(bool right)
	{
		float currAngle = Camera.main.transform.rotation.eulerAngles.y;
		// Targets snap to the 30 degree grid of stands; the +10 and +20 offsets bias rounding so a
		// camera sitting just short of a stand does not stop on that same stand.
		float dest = right ? Mathf.Floor((currAngle + 10f) / 30f) * 30f + 30f :
			Mathf.Floor((currAngle + 20f) / 30f) * 30f - 30f;
		scrollDist = dest - currAngle;
	}

	// Set camera Y rotation angle

	private void TurnCameraY(float angle)
	{
		// Only yaw changes; pitch and roll stay as captured when the drag or the scene started.
		Camera.main.transform.rotation = Quaternion.Euler(cameraDragStart.x, angle, cameraDragStart.z);
	}

	// Check for click on trophy pedestal

	private void CheckClick()
	{
		// Raycast to the mouse tap on a trigger to a walkable object (i.e. room objects)

		Vector2 tap = Input.mousePosition;
		Ray cameraRay = Camera.main.ScreenPointToRay(tap);

		if (!Physics.Raycast(cameraRay, out RaycastHit hit, MAX_RAY_LENGTH, rayMask, QueryTriggerInteraction.Collide))
		{
			return;
		}

		// Check for UI in the way

		if (UIUtils.MouseIsOverUI())
		{
			// The raycast runs first, so a click over UI that also hits a stand is still dropped
			// here.
			return;
		}

		// Compare to trophies

		Transform hitTransform = hit.collider.transform, parent = hitTransform.parent;
		// Assumes every hit collider on the Player layer has a parent.
		if (parent.name == "DOORS")
		{
			ExitTrophyRoom();
			return;
		}

		trophyNum = -1;
		for (int i = 0; i < trophies.Length && trophyNum < 0; ++i)
		{
			if (trophies[i].transform == hitTransform)
			{
				trophyNum = i;
			}
		}

		if (trophyNum >= 0)
		{
			ShowTrophy();
		}
	}

	// Load trophy menu with data

	private void ShowTrophy()
	{
		// Clear tutorial popup

		if (!TutorialSystem.IsDone(TutorialSystem.ID.TrophyRoom))
		{
			GameManager.ts.Hide();
			TutorialSystem.SetDone(TutorialSystem.ID.TrophyRoom);
			GameManager.SaveSoon(60f);
		}

		// Turn camera to trophy

		TurnCameraY(30f * trophyNum - 150f);

		// Set values

		AchManager.TrophyInfo info = AchManager.allTrophyInfo[trophyNum];

		trophyTitle.text = info.name + " Trophy";

		int currLevel = info.level;
		// A level past the end of goals, or a non-positive goal, marks the trophy as maxed.
		long goal = currLevel < info.goals.Length ? info.goals[currLevel] : -1;

		StringBuilder sb = new StringBuilder();

		if (goal <= 0)
		{
			sb.Append("This is the highest level for this trophy. Well done.");
		}
		else
		{
			long diff = goal - info.value;

			sb.Append(currLevel == 0 ? "First" : "Next").Append(" trophy level requires ");
			sb.Append(FormatNum.Format(diff, false)).Append(" more ");
			// The task text holds a %s% marker that becomes "s" unless exactly one more is needed.
			sb.Append(info.task.Replace("%s%", diff == 1L ? string.Empty : "s")).Append(".");
		}

		trophyDesc.text = sb.ToString();

		sb.Length = 0;

		if (currLevel == 0)
		{
			sb.Append("None");
		}
		else
		{
			// Fractional value can be interpreted with a small bias

			sb.Append(FormatNum.Format(info.buffVals[currLevel - 1] * 100.0001f, false)).Append("% ").Append(info.reward);
		}

		currBonus.text = sb.ToString();

		sb.Length = 0;

		if (goal <= 0)
		{
			sb.Append("None");
		}
		else
		{
			// Fractional value can be interpreted with a small bias

			sb.Append(FormatNum.Format(info.buffVals[currLevel] * 100.0001f, false)).Append("% ").Append(info.reward);
		}

		nextBonus.text = sb.ToString();

		if (goal > 0)
		{
			// Progress is the raw value over the next goal, so the fill is not reset to zero at
			// each level.
			progFill.fillAmount = info.value / (float)goal;
			progValue.text = FormatNum.Format(info.value, false) + " / " + FormatNum.Format(goal, false);
			progBar.SetActive(true);
		}
		else
		{
			progBar.SetActive(false);
		}

		// Show

		trophyMenu.SetActive(true);
		activeMenu = trophyMenu;
	}

	// Close open menu

	public void CloseMenu()
	{
		if (activeMenu != null)
		{
			activeMenu.SetActive(false);
		}		
	}

	// Go back to town hall

	public void ExitTrophyRoom()
	{
		GameManager.LoadScene("MainTown", true);
	}
}
