using UnityEngine;

/// <summary>
/// Draws arrows for tagged objects. Off-screen objects get an arrow clamped to the screen edge, and
/// on-screen ones get an arrow hovering beside them. This must sit on a Camera.
/// </summary>
public class RadarArrows : MonoBehaviour{
	[System.Serializable]
	public class ArrowDiscriptor{
		public Texture friendlyArrow;
		public Texture enemyArrow;
		
		public string tagToFind = "Enemy";
		public bool TestForTeam = true;
	}
	public ArrowDiscriptor[] ArrowList;
	private float xCenter;
	private float yCenter;

	public float size = 30;
	public bool hoverOnScreen = true;
	public float distanceAbove = 20;
	public float blindSpot = 0.5f;
	public float hoverAngle = 270;// 270 is "1:30"

	private float halfSize;
	private float screenSlope;
	private bool errorless;

	Camera cam;

	bool matchOver = false;
	private bool showArrows = false;

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<int,string,string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger.AddListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<int,string,string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger.RemoveListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}


	// Use this for initialization
	void Start (){
		cam = GetComponent<Camera>();
		
		if(null == cam)
		{
			Debug.LogError("RadarArrows must be attach to a camera.");
			errorless = false;
		}
		else
		{
			errorless = true;
		}
	}
	
	void OnGUI () 
	{
		// && binds tighter than ||, so the welcome-panel check only blocks drawing when an
		// adventure map name is set. Drawing happens only on Repaint so each arrow is drawn once
		// per frame.
		if(!showArrows && !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName) || !Event.current.type.Equals(EventType.Repaint) || !errorless || matchOver == true)
		{
			return;
		}
		
		xCenter = cam.pixelWidth/2;
		yCenter = cam.pixelHeight/2;
		
		screenSlope = (float)cam.pixelHeight/(float)cam.pixelWidth;

		halfSize = size/2;

		// Get the local ship's team
		int localTeam = -1;
		// localTeam stays -1 if no listener answers.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
		
		for(int i=0; i<ArrowList.Length; i++)
		{
			GameObject[] markersToDisplay = GameObject.FindGameObjectsWithTag(ArrowList[i].tagToFind);
			for(int j = 0; j < markersToDisplay.Length; ++j)
			{
				// Example: hoverAngle 270 gives correctedAngle 90, so hoverPoint is the camera's
				// up vector.
				float correctedAngle = hoverAngle-180f;
				float angle = correctedAngle *Mathf.Deg2Rad;
				
				Vector3 hoverPoint = cam.transform.right*Mathf.Cos(angle) + cam.transform.up*Mathf.Sin(angle);
				
				Vector3 thisObjectLocation = (markersToDisplay[j].transform.position+ (hoverPoint*distanceAbove));
				
				// if this is an invalid object, then just don't draw it
				if(thisObjectLocation.x < -9000 && thisObjectLocation.y < -9000 && thisObjectLocation.z < -9000)
					continue;
				
				Vector3 viewportPoint = cam.WorldToViewportPoint(thisObjectLocation);
				
				// Behind the camera the projection is mirrored. Negating x and y moves the point
				// to the opposite side, and z < 0 always takes the off-screen branch below.
				if(viewportPoint.z < 0f)
				{
					viewportPoint.x *= -1;
					viewportPoint.y *= -1;
				}
				
				// Points in front always pass. Points behind pass only when both x and y lie
				// outside the blind-spot band, e.g. blindSpot 0.5 skips 0.25..0.75. z exactly 0
				// never draws.
				if(viewportPoint.z > 0f 
				   || (viewportPoint.z < 0f
					   && (viewportPoint.x > 0.5f+(blindSpot/2f) || viewportPoint.x < 0.5f-(blindSpot/2f))
					   && (viewportPoint.y < 0.5f-(blindSpot/2f) || viewportPoint.y > 0.5f+(blindSpot/2f)))
				   )
				{
					float x = viewportPoint.x * cam.pixelWidth;
					// GUI y grows downward while viewport y grows upward.
					float y = cam.pixelHeight-(viewportPoint.y * cam.pixelHeight);
					
					if(viewportPoint.z < 0f || y < 0 || y > cam.pixelHeight || x < 0 || x > cam.pixelWidth)
					{
						// OFF SCREEN CODE
						
						float rot = CalculateAngle(cam.pixelWidth/2, cam.pixelHeight/2, x, y);

						Vector2 projectedPoint = ProjectToEdge(x,y);

						// A null texture skips the marker before GUI.matrix is rotated, so no
						// rotation is left applied.
						Texture tex = GetObjectTexture(localTeam, markersToDisplay[j], ArrowList[i]);
						if(tex == null)
							continue;
						
						// RotateAroundPivot changes GUI.matrix, and the opposite rotation must
						// follow the draw or every later arrow inherits it.
						GUIUtility.RotateAroundPivot(rot, projectedPoint);
						Graphics.DrawTexture(new Rect(projectedPoint.x-halfSize, projectedPoint.y-halfSize, size,size), tex);
						GUIUtility.RotateAroundPivot(-rot, projectedPoint);
					}
					else if (hoverOnScreen)
					{
						//ON SCREEN CODE
						float tempPointY = (Mathf.Sin(angle)*size);
						float tempPointX = Mathf.Cos(angle)*size;

						Texture tex = GetObjectTexture(localTeam, markersToDisplay[j], ArrowList[i]);
						if(tex == null)
							continue;
						
						// Rotate around temporary X
						GUIUtility.RotateAroundPivot((-correctedAngle+180f),new Vector2(x+tempPointX, y-tempPointY));
						Graphics.DrawTexture(new Rect(x+tempPointX, y-tempPointY-halfSize, size, size), tex, null);
						// Rotate back, should only be doing what GUIUtility.RotateAroundPivot(360-x) is doing.
						GUIUtility.RotateAroundPivot((+correctedAngle-180f),new Vector2(x+tempPointX, y-tempPointY));
					}
				} 
			}
		}
	}
	
	Texture GetObjectTexture(int localTeamID, GameObject obj, ArrowDiscriptor thisArrow)
	{
		int objTeam = -1;
		// objTeam stays -1 if the object does not answer GetTeam. It then counts as friendly only
		// when localTeam is also -1.
		Messenger<int>.Broadcast(obj, "GetTeam", ref objTeam, true);
		
		// if this arrow disregards team, its automatically friendly
		if(!thisArrow.TestForTeam)
			return thisArrow.friendlyArrow;
		
		// any other check is based on team matches
		if(localTeamID == objTeam)
			return thisArrow.friendlyArrow;
		
		// default return enemy arrow, including if its not a match team for some reason, return enemy texture
		return thisArrow.enemyArrow;
	}
	
	// this function is returning an angle from 0 to 360.
	// 0 indicates a point to the right
	// 90 indicates a point above
	// and so on.
	//
	// Note that this angle is being measured counter clockwise
	float CalculateAngle(float x1, float y1, float x2, float y2){
		// Atan yields -90..90 and width < 0 adds 180, so results span -90..270. Example: dx -10,
		// dy 0 gives 180. width 0 divides to infinity, giving ±90.
		float width = x2-x1;
		float height = y2-y1;
		
		float theta;
		theta = Mathf.Atan(height/width);
		float angle = (theta*180)/3.1415926f;
		
		// This works for a right handed system, which Unity (sort of) uses
		if(width < 0)
		{
			angle += 180;
		}
		return angle;
	}


	// this takes a point relative to the screen and gets the rectangle that intersects the screen with that point and continues in that direction
	Vector2 ProjectToEdge(float x2, float y2){
		// main formula to get things out correctly
		float x = x2- cam.pixelWidth/2;
		float y = y2- cam.pixelHeight/2;
		
		// Comparing against screenSlope (height/width) picks the exit edge. On 1920x1080
		// screenSlope is 0.5625, so slope 1 exits top or bottom. x 0 gives an infinite slope,
		// which also exits top or bottom.
		float slope = y/x;
		
		Vector2 point = new Vector2(0,0);
		if(slope > screenSlope || slope < -screenSlope)
		{
			// y = halfSize or
			// y = screenHeight-halfSize
			// are acceptable values for edges
			
			// find the shorter side to move (divide by infinity and get 0 as well, so if y is 0, good)
			// this is me going from x to y (things are relative to center of screen
			float edgeSize = (yCenter-halfSize)/y;
			if(y < 0)
			{
				point.y = halfSize;
				edgeSize*=-1;
			}
			else
			{
				point.y = cam.pixelHeight-halfSize;
			}
			point.x = xCenter+x*edgeSize;
		}
		else
		{
			// x = halfSize or
			// x = screenWidth-halfSize
			// are acceptable values for edges

			float edgeSize = (xCenter-halfSize)/x;
			if(x < 0)
			{
				point.x = halfSize;
				edgeSize*=-1;
			}
			else
			{
				point.x = cam.pixelWidth-halfSize;
			}
			point.y = (yCenter+y*edgeSize);
		}
		return point;
	}
	
	void OnMatchOver()
	{
		matchOver = true;
	}
	
	public void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
	{
		matchOver = true;
	}

	void OnWelcomePanelDismissed()
	{
		showArrows = true;
	}
}
