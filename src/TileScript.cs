/*
 * Runs one tile on a grid. The tile falls, can be dragged with the mouse or a finger, and moves
 * together with every tile it can reach through tilesLinked. Each Update rebuilds the linked group
 * and the list of tiles that block it, works out a rectangle of allowed positions, and picks as
 * master the group member with the lowest instance ID. In LateUpdate only the master moves the
 * whole group. It passes the requested offset through each member's borders and collision check in
 * turn. Every tile then clears its drag request, and the shared TilesObjectsManager supplies the
 * list of all enabled tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
 
[SelectionBase]
public class TileScript : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
	/// <summary>
	/// The gap between the requested and the allowed drag is clamped to ±1 unit and scaled so that
	/// 1 unit shifts the sprite by 0.08. For example, a requested x of 0.5 with an allowed x of 0
	/// gives a sprite offset of 0.04.
	/// </summary>
	private const float maxSpriteOffset = 0.08f;
	private const float distanceForMaxSpriteOffset = 1;
	
	public float fallSpeed;
	public float upSpeed;
	public Sprite[] sprites;
	public int value;

	/// <summary>
	/// xMin/xMax and yMin/yMax hold the positions of the nearest blockers, or the board edges. The
	/// tile centre may range from min+1 to max-1.
	/// </summary>
	private Rect _moveBorders;
	private Vector2 _targetPosition;
	private bool _dragging;

	/// <summary>
	/// These are written in Update by whichever member is being dragged, read by the master in
	/// LateUpdate, and cleared again in LateUpdate.
	/// </summary>
	public bool _draggingGroup;
	public bool _groupMaster;
	public Vector2 _moveVector;
	public Vector2 _dragVector;

	public List<GameObject> tilesLinked = new List<GameObject>();
	private List<TileScript> _allTilesLinked = new List<TileScript>();
	private List<Transform> _blockingTilesForMe = new List<Transform>();
	
	private GameObject _rightLink;
	private GameObject _bottomLink;

	public bool falling;
	
	private bool _newTile;
	
	private float _startTimer;
	
	/// <summary>
	/// Static, so all tiles share one flag and a press claims only one tile. It is cleared when the
	/// button is released or no touches remain.
	/// </summary>
	private static bool dragInProgress;
	
	public void Awake()
	{
		_rightLink = transform.Find("Sprite/LinkToRight").gameObject;
		_bottomLink = transform.Find("Sprite/LinkToBottom").gameObject;
	}
	
	void Start () 
	{
		// The value is clamped to 1..20. The sprite whose name equals the value's text is chosen,
		// or the first sprite if none matches, so a value of 25 uses the sprite named "20".
		value = Mathf.Clamp(value, 1, 20);
		
		var sprite = sprites[0];
		foreach (var spr in sprites)
		{
			if (spr.name == value.ToString())
			{
				sprite = spr;
			}
		}

		transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite = sprite;
		_newTile = true;
		// For 0.15 s the tile does not fall on its own, and other tiles treat it as blocking even
		// if their values match.
		_startTimer = 0.15f;
	}

	void Update () 
	{
		UpdateDragging();
		
		if (_dragging)
		{
			// The offset from the tile to the pointer is copied to every group member, so the
			// master sees it whichever member was grabbed.
			var shiftDrag = _targetPosition - (Vector2) transform.position;
		
			_draggingGroup = true;
			_dragVector = shiftDrag;

			foreach (var tileScript in _allTilesLinked)
			{
				tileScript._draggingGroup = true;
				tileScript._dragVector = shiftDrag;
			}
		}

		if (_newTile)
		{
			_startTimer -= Time.deltaTime;
			if (_startTimer <= 0)
			{
				_newTile = false;
				_startTimer = 0;
			}
		}

		UpdateLinksSprites();
		UpdateAllLinkedTilesList();
		UpdateAllBlockingTilesList();
		
		UpdateMoveBorders();
		
		// A lone tile is always its own master. Otherwise only the lowest instance ID wins, so
		// only one member moves the group each frame.
		if (_allTilesLinked.Count <= 1)
		{
			_groupMaster = true;
		}
		else
		{
			var minInstanceId = GetInstanceID();
			foreach (var tileScript in _allTilesLinked)
			{
				minInstanceId = Mathf.Min(minInstanceId, tileScript.GetInstanceID());
			}

			_groupMaster = GetInstanceID() == minInstanceId;
		}
	}

	public void LateUpdate()
	{
		if (_groupMaster)
		{
			var spriteOffset = Vector2.zero;
			if (_draggingGroup)
			{
				// Each member clamps the vector to its borders and hands the reduced vector on,
				// then each member corrects it for collisions. The result therefore suits every
				// member. For example, a drag of x 0.6 limited to 0.4 by member A and then to 0.3
				// by member B moves the group 0.3.
				var possibleDragVector = _dragVector;

				foreach (var tileScript in _allTilesLinked)
				{
					possibleDragVector = tileScript.CalculateDragVector(possibleDragVector);
				}
				foreach (var tileScript in _allTilesLinked)
				{
					possibleDragVector = tileScript.CorrectDragVectorIfCollided(possibleDragVector);
				}
				foreach (var tileScript in _allTilesLinked)
				{
					tileScript.transform.Translate(possibleDragVector);
				}
				
				spriteOffset = _dragVector - possibleDragVector;
				spriteOffset.x = Mathf.Clamp(spriteOffset.x, -distanceForMaxSpriteOffset, distanceForMaxSpriteOffset);
				spriteOffset.y = Mathf.Clamp(spriteOffset.y, -distanceForMaxSpriteOffset, distanceForMaxSpriteOffset);
				spriteOffset = spriteOffset / distanceForMaxSpriteOffset * maxSpriteOffset;
				
				// While dragging, the fall starts at zero, so it can only turn negative: a member
				// below yMin+1 pushes the group up. The Max caps that lift at 0.2 per frame.
				var fallVector = 0f;

				foreach (var tileScript in _allTilesLinked)
				{
					fallVector = tileScript.CalculateFallValue(fallVector);
				}
				
				fallVector = Mathf.Max(fallVector, -0.2f);
				
				var fallVectorTotal = new Vector3(0, -fallVector, 0);
				
				foreach (var tileScript in _allTilesLinked)
				{
					tileScript.transform.Translate(fallVectorTotal);
				}
			}
			else
			{
				// When not dragged, x snaps to the nearest whole column in one step. For example,
				// x 3.3 gives a shiftX of -0.3.
				var shiftX = Mathf.Round(transform.position.x) - transform.position.x;
				
				// Per frame, the fall is capped at 1 unit and the rise at 0.2.
				var simpleFallSpeed = Mathf.Min(fallSpeed * Time.deltaTime, 1f);
				var simpleUpSpeed = Mathf.Min(upSpeed * Time.deltaTime, 0.2f);
				
				var fallValue = simpleFallSpeed;
				if (_newTile)
				{
					fallValue = 0;
				}

				foreach (var tileScript in _allTilesLinked)
				{
					fallValue = tileScript.CalculateFallValue(fallValue);
				}
				
				fallValue = Mathf.Max(fallValue, -simpleUpSpeed);

				var shiftVector = new Vector3(shiftX, -fallValue, 0);
				foreach (var tileScript in _allTilesLinked)
				{
					tileScript.transform.Translate(shiftVector);
				}
				
				// The drop sound plays once, on the frame the group goes from falling to still.
				bool fallingThisFrame = fallValue > 0.0001f;
				if (falling && !fallingThisFrame)
				{
					SoundManager.Instance.PlaySound("drop2", false);
				}
				falling = fallingThisFrame;
			}
			
			foreach (var tileScript in _allTilesLinked)
			{
				tileScript.UpdateSpritePosition(spriteOffset);
			}
		}

		// This runs on every tile, master or not, so a drag request lasts one frame unless Update
		// renews it.
		_dragVector = Vector2.zero;
		_draggingGroup = false;
	}

	/// <summary>
	/// Returns the given fall amount, or less, so the tile centre stays at yMin+1 or above. The
	/// result is negative when the tile already sits below that. For example, y 5, yMin 3 and a
	/// fall of 1.5 reach 3.5, which is clamped to 4, so 1 is returned. Chaining across members
	/// yields the smallest value.
	/// </summary>
	private float CalculateFallValue(float fallValue)
	{
		var newPositionY = transform.position.y - fallValue;
		if (_moveBorders.yMin + 1 > newPositionY)
		{
			newPositionY = _moveBorders.yMin + 1;
		}
		return transform.position.y - newPositionY;
	}
	
	/// <summary>
	/// Clamps x to xMin+1..xMax-1. If yMax-2 falls below yMin, yMax is raised to yMin+2 in the
	/// stored borders, so the y clamp range never inverts.
	/// </summary>
	private Vector2 CalculateDragVector(Vector2 dragVector)
	{
		var newPosition = (Vector2) transform.position + dragVector;
		
		newPosition.x = Mathf.Clamp(newPosition.x,_moveBorders.xMin + 1, _moveBorders.xMax - 1);
		
		if (_moveBorders.yMax - 2 < _moveBorders.yMin)
		{
			_moveBorders.yMax = _moveBorders.yMin + 2;
		}
		newPosition.y = Mathf.Clamp(newPosition.y,_moveBorders.yMin + 1, _moveBorders.yMax - 1);
		
		return newPosition - (Vector2)transform.position;
	}

	private Vector2 CorrectDragVectorIfCollided(Vector2 dragVector)
	{
		var newPosition = CalculateNotCollidedPosition((Vector2) transform.position + dragVector);
		return newPosition - (Vector2) transform.position;
	}

	/// <summary>
	/// Walks tilesLinked breadth-first, and the HashSet stops cycles from repeating. The result
	/// includes this tile.
	/// </summary>
	private void UpdateAllLinkedTilesList()
	{
		var allTilesLinked = new HashSet<GameObject>();
		allTilesLinked.Add(gameObject);
		var tilesLinkedNotUpdated = tilesLinked.ToList();
		while (tilesLinkedNotUpdated.Count > 0)
		{
			var newLinkedTiles = new List<GameObject>();
			foreach (var tileLinked in tilesLinkedNotUpdated)
			{
				if (!allTilesLinked.Contains(tileLinked))
				{
					allTilesLinked.Add(tileLinked);
					newLinkedTiles.Add(tileLinked);
				}
			}
			tilesLinkedNotUpdated.Clear();
			
			foreach (var tileLinked in newLinkedTiles)
			{
				tilesLinkedNotUpdated.AddRange(tileLinked.GetComponent<TileScript>().tilesLinked);
			}
		}
		
		_allTilesLinked = new List<TileScript>();
		foreach (var tileLinked in allTilesLinked)
		{
			_allTilesLinked.Add(tileLinked.GetComponent<TileScript>());
		}
	}

	/// <summary>
	/// Tiles of another value, or still new, block this tile unless they are in its own group.
	/// Settled tiles of the same value do not block it.
	/// </summary>
	private void UpdateAllBlockingTilesList()
	{
		var allTiles = TilesObjectsManager.instance.allTilesScripts;
		_blockingTilesForMe = new List<Transform>(allTiles.Length);
		foreach (var tileScript in allTiles)
		{
			if (tileScript.value != value || tileScript._newTile)
			{
				if (!_allTilesLinked.Contains(tileScript))
				{
					_blockingTilesForMe.Add(tileScript.transform);
				}
			}
		}
	}
	
	/// <summary>
	/// The nearest blockers within 0.7 in the same row set xMin and xMax. Those within 0.7 in the
	/// same column set yMin and yMax. With no blockers, the limits are 0..8 and 0..9.
	/// </summary>
	private void UpdateMoveBorders()
	{
		var pos = (Vector2)transform.position;
		var xMin = 0f;
		var xMax = 8f;
		foreach (var blockTile in _blockingTilesForMe)
		{
			if (Mathf.Abs(blockTile.position.y - pos.y) < 0.7f)
			{
				if (blockTile.position.x < pos.x)
				{
					if (blockTile.position.x > xMin)
					{
						xMin = blockTile.position.x;
					}
				}
				else
				{
					if (blockTile.position.x < xMax)
					{
						xMax = blockTile.position.x;
					}
				}
			}
		}

		var yMin = 0f;
		var yMax = 9f;
		
		foreach (var blockTile in _blockingTilesForMe)
		{
			if (Mathf.Abs(blockTile.position.x - pos.x) < 0.7f)
			{
				if (blockTile.position.y < pos.y)
				{
					if (blockTile.position.y > yMin)
					{
						yMin = blockTile.position.y;
					}
				}
				else
				{
					if (blockTile.position.y < yMax)
					{
						yMax = blockTile.position.y;
					}
				}
			}
		}

		// Counts every tile exactly in this column and below it. If prediction stays on, yMin is
		// raised to that count. For example, 3 tiles below and a blocker-based yMin of 2 give a
		// yMin of 3, so the lowest centre is 4.
		var countBlockingTilesBelow = 0;
		bool usePredictionFall = true;
		foreach (var tileScript in TilesObjectsManager.instance.allTilesScripts)
		{
			if (Mathf.Abs(tileScript.transform.position.x - pos.x) < 0.001f)
			{
				if (tileScript.transform.position.y < pos.y)
				{
					countBlockingTilesBelow++;

					if (tileScript.value == value)
					{
						// A same-value tile within about one unit below turns prediction off, and
						// continue skips its link check.
						if (pos.y - tileScript.transform.position.y - 1.001f < 0)
						{
							usePredictionFall = false;
							continue;
						}
					}

					// Prediction is also turned off when a tile below links to this one.
					if (tileScript.tilesLinked.Contains(gameObject))
					{
						usePredictionFall = false;
					}
				}
			}
		}
		
		// Read from each member's own drag state, which does not depend on which tile updates first.
		if (_allTilesLinked.Exists(t => t._dragging))
		{
			usePredictionFall = false;
		}
		
		if (usePredictionFall)
		{
			yMin = Mathf.Max(yMin, countBlockingTilesBelow);
		}
		
		_moveBorders = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	/// <summary>
	/// The right link is shown if any linked tile is more than 0.5 to the right. The bottom link is
	/// shown if any is more than 0.5 below.
	/// </summary>
	private void UpdateLinksSprites()
	{
		bool rightActive = false;
		bool bottomActive = false;
		foreach (var tileLinked in tilesLinked)
		{
			if (transform.position.x < tileLinked.transform.position.x - 0.5f)
			{
				rightActive = true;
			}

			if (transform.position.y > tileLinked.transform.position.y + 0.5f)
			{
				bottomActive = true;
			}
		}

		_rightLink.SetActive(rightActive);
		_bottomLink.SetActive(bottomActive);
	}

	public void UpdateSpritePosition(Vector2 spriteLocalPosition)
	{
		var vecPos = (Vector3)spriteLocalPosition;
		if (_draggingGroup)
		{
			// While the group is dragged, its sprites move to z -0.1.
			vecPos.z = -0.1f;
		}

		transform.Find("Sprite").localPosition = vecPos;
	}
	
	/// <summary>
	/// For each overlapping blocker in list order, the position is pushed a full unit away along
	/// the axis with the larger gap, in one pass. For example, (3.3, 5.1) against a blocker at (3,
	/// 5) has dx 0.3 and dy 0.1, so x becomes 4.
	/// </summary>
	private Vector2 CalculateNotCollidedPosition(Vector2 possiblyCollidedPos)
	{
		Vector2 resultPos = possiblyCollidedPos;
		foreach (var blockTransform in _blockingTilesForMe)
		{
			var deltax = Mathf.Abs(blockTransform.position.x - resultPos.x);
			var deltay = Mathf.Abs(blockTransform.position.y - resultPos.y);
			if (deltax < 1f && deltay < 1f)
			{
				if (deltax > deltay)
				{
					if (resultPos.x > blockTransform.position.x)
					{
						resultPos.x = blockTransform.position.x + 1f;
					}
					else
					{
						resultPos.x = blockTransform.position.x - 1f;
					}
				}
				else
				{
					if (resultPos.y > blockTransform.position.y)
					{
						resultPos.y = blockTransform.position.y + 1f;
					}
					else
					{
						resultPos.y = blockTransform.position.y - 1f;
					}
				}
			}
		}
		return resultPos;
	}

	public void OnDrag(PointerEventData eventData)
	{
		var pos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
		_targetPosition = pos;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_dragging = false;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_dragging = true;
	}

	private void UpdateDragging()
	{
		// Skipped while the time scale is below 0.1, which keeps the previous drag state.
		if (Time.timeScale < 0.1f)
		{
			return;
		}

		if (Input.touchSupported)
		{
			UpdateDraggingTouch();
		}
		else
		{
			UpdateDraggingMouse();
		}
	}

	private void UpdateDraggingMouse()
	{
		// A release clears both the shared flag and this tile's drag.
		if (!Input.GetMouseButton(0))
		{
			dragInProgress = false;
			_dragging = false;
			return;
		}
		
		// A new press claims this tile only if it lands within 0.5 of the centre on both axes. The
		// first tile to claim it sets the shared flag, which stops the others.
		if (!dragInProgress && Input.GetMouseButtonDown(0))
		{
			var pos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
			var currentpos = (Vector2)transform.position;

			if (Mathf.Abs(pos.x - currentpos.x) < 0.5f && Mathf.Abs(pos.y - currentpos.y) < 0.5f)
			{
				dragInProgress = true;

				_dragging = true;
			}
		}

		if (dragInProgress && _dragging)
		{
			var pos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
			_targetPosition = pos;

			if (Input.GetMouseButtonUp(0))
			{
				_dragging = false;
			}
		}
	}
	
	private void UpdateDraggingTouch()
	{
		if (Input.touchCount < 1)
		{
			dragInProgress = false;
			_dragging = false;
			return;
		}

		// Only the first touch is used.
		var t = Input.GetTouch(0);

		if (!dragInProgress && t.phase == TouchPhase.Began)
		{
			var pos = (Vector2)Camera.main.ScreenToWorldPoint(t.position);
			var currentpos = (Vector2)transform.position;

			if (Mathf.Abs(pos.x - currentpos.x) < 0.5f && Mathf.Abs(pos.y - currentpos.y) < 0.5f)
			{
				dragInProgress = true;

				_dragging = true;
			}
		}

		if (dragInProgress && _dragging)
		{
			var pos = (Vector2)Camera.main.ScreenToWorldPoint(t.position);
			_targetPosition = pos;

			if (t.phase == TouchPhase.Ended)
			{
				_dragging = false;
			}
		}
	}

	public void OnDestroy()
	{
		// Removes this tile from each partner's links, so no partner keeps a link to a destroyed
		// object.
		foreach (var tileLinked in tilesLinked)
		{
			tileLinked.GetComponent<TileScript>().tilesLinked.RemoveAll(o => o == gameObject);
		}
	}

	public void OnEnable()
	{
		// The tile registers with the manager while enabled, so the manager's instance must
		// already be set.
		TilesObjectsManager.instance.AddTile(this);
	}

	public void OnDisable()
	{
		TilesObjectsManager.instance.RemoveTile(this);
	}
}
