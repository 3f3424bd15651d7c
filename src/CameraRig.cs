using UnityEngine;

public class CameraRig : MonoBehaviour
{
	#region Variables

	// reference (for convenience)
	public static CameraRig inst = null;
	public Camera miniCamera;		// camera looking downwards


	// Local constants
	private const float rotateSpeed = 5f;		// only used for pressing buttons

	private const float smoothing = 5f;			// How fast before you catch up to the ball
	private static int miniCamSize = 15;
	public static int MiniCamSize
	{
		get { return miniCamSize; }
		// The 10 to 35 range keeps the margins non-negative. At 35, camMargin is 50, so a 50-wide
		// map gets zero width and the minimap pins to its camp position.
		set { miniCamSize = Mathf.Clamp (value, 10, 35); }
	}
	private const float marginFactor = 20f / 14f;		// ex : you really want to set the boundary at 10, then create (10 * 20/14) distance wider (making the camera inside the boundary better)
	private Rect miniCamRange;							// Describes the range of located in the screen(position = left bottom corner)

	// Position(=left lower vertex) of the each three floor camps
	private static Vector2[] campMapPos = new Vector2[] {
	new Vector2(450, 370),    // main ( temp, this position is not used anyway)
	new Vector2(  90,   90),  // map1 start
	new Vector2( 250,   90),
	new Vector2( 410,   90),
	new Vector2(  90,  250),
	new Vector2( 250,  250),
	new Vector2( 410,  250),
	new Vector2(  90,  410),
	new Vector2( 250,  410),
	new Vector2(   0,    0),  // map9 (reserved; in floor 1, there are 9 maps)
	new Vector2( 375,  370),  // map10 start
	new Vector2( 377,  450),
	new Vector2( 377,  377),
	new Vector2( 375,  445),
	new Vector2( 443,  375),  // map14 (4 camps)
	new Vector2( 450,  370),
	new Vector2( 450,  450),
	new Vector2( 446,  450),
	new Vector2( 370,  370),  // map 18 (4 camps)
	new Vector2( 370,  440),
	new Vector2( 370,  372),
	new Vector2( 445,  415),
};

	Transform mainRig;		// main rig (Position = player character, Rotation = only controlled by developer)
	Transform miniRig;		// And its RIG


	// for to avoid lerping from the beginning
	bool first = true;
	#endregion
	#region Referenced functions (called by script)

	void Awake()
	{
		inst = this;
	}


	void Start()
	{
		mainRig = Camera.main.transform.parent;
		miniRig = miniCamera.transform.parent;


		// Add an AudioListener to main camera Rig
		mainRig.gameObject.AddComponent <AudioListener> ();

		// Only the rig's listener should stay active. Two enabled listeners in a scene draw a
		// Unity warning.
		Camera.main.GetComponent<AudioListener> ().enabled = false;


	}



	void FixedUpdate ()
	{	
		// Camera handling ( must be after moving)
		PlayerController player = PlayerManager.current;
		if (player != null) RigUpdate (player.transform, Vector3.zero);
	}


	public void RigUpdate(Transform playerTrans, Vector3 playerOffset)
	{

		Vector3 rigPos = playerTrans.position + playerOffset;

		// if first time or miniCameraSize has changed
		if(first || miniCamera.orthographicSize != miniCamSize)
		{
			miniCamera.orthographicSize = miniCamSize;
			SetupRigs (rigPos);
		}			

		// ROTATION
		// rotate the camera rig (main) in accordance to the controller status
		if (GameManager.stageType == GameManager.StageType.Tower)
		{
			mainRig.localRotation = Quaternion.Lerp (mainRig.localRotation, GameManager.cameraDir, Time.deltaTime * smoothing);
			miniRig.localRotation = mainRig.localRotation;
		}


		// POSITION
		mainRig.localPosition = first? rigPos : Vector3.Lerp (mainRig.localPosition, rigPos, smoothing * Time.deltaTime);
		// The range is centre ± half-size. For Labyrinth at size 15, camMargin ≈ 21.43, width ≈
		// 38.57, so x stays within about 11.43 to 88.57. The height stays 15 above the player.
		Vector3 miniRigPos = new Vector3(
			Mathf.Clamp(rigPos.x, miniCamRange.x - miniCamRange.width, miniCamRange.x + miniCamRange.width),
			playerTrans.localPosition.y + playerOffset.y + 15,
			Mathf.Clamp(rigPos.z, miniCamRange.y - miniCamRange.height, miniCamRange.y + miniCamRange.height));

		miniRig.localPosition = miniRigPos;



		// clear Flag
		first = false;
	}

	public void SetFirst()
	{
		first = true;
	}

	/// <summary>
	/// The next RigUpdate overwrites the mini rig offset, and the main rig lerps back.
	/// </summary>
	public void MoveCam(Vector3 moveVec)
	{
		mainRig.localPosition += moveVec;
		miniRig.localPosition += moveVec;
	}

	#endregion





	void SetupRigs(Vector3 playerPos)
	{
		// These are read again on each setup, so the rigs follow whichever camera is Camera.main
		// now.
		mainRig = Camera.main.transform.parent;
		miniRig = miniCamera.transform.parent;

		float camMargin = miniCamSize * marginFactor;


		// Rotate Main and Mini by Status of controllers
		mainRig.localRotation = GameManager.cameraDir;
		miniRig.localRotation = GameManager.cameraDir;

		switch (GameManager.stageType)
		{
		case GameManager.StageType.Plain:
		case GameManager.StageType.Cavern:
			int mapNum = GameManager.mapNum;
			// mapNum must be 0 to 21, or this index throws.
			Vector2 campPos = campMapPos[mapNum];
			// miniRig's position : left bottom vertex of Boundary Rectangle( = player position on) , Cam size : The size of Boundary Rectangle
			float Xsize = (mapNum >= 9)? (50) : (50 + 40);  // Map size : width
			// Map 21 alone is 85 tall.
			float Ysize = (mapNum == 21)? (50 + 35) : (mapNum >= 9)? (50) : (50 + 40);  // Map size : height


			// camMargin : Camera can located this margin's distance outside the boundary
			miniCamRange = new Rect(campPos.x, campPos.y, Xsize - camMargin, Ysize - camMargin);
			break;
		case GameManager.StageType.IdleMine:
			// min 70 - max 127   ## + camMargin : the camera must contain the "Boundary position +camMargin"
			miniCamRange = new Rect(100, 100 , 100 - camMargin, 100 - camMargin);
			break;
		case GameManager.StageType.Labyrinth:
			miniCamRange = new Rect(50, 50, 60 - camMargin, 60 - camMargin);
			break;
		case GameManager.StageType.Tower:
			miniCamRange = new Rect(300, 100, 100 - camMargin, 100 - camMargin);
			break;

		case GameManager.StageType.RoyalDragons:
			miniCamRange = new Rect(100 , 100 , 100 - camMargin, 100 - camMargin);
			break;
		default:
			// No margin is taken off here, so the range spans 0 to 500 on both axes.
			miniCamRange = new Rect(250, 250 , 250, 250);
			break;
		}
	}


}
