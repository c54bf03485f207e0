using UnityEngine;

public class Flicker : MonoBehaviour {

	private MapController		map_controller;
	private Vector2				drag_start_point;
	private bool				dragging;

	// Use this for initialization
	void Start () {
		map_controller = GameObject.Find("MapController").GetComponent<MapController>();
	}
	
	// Update is called once per frame
	void Update () {
		// While a key is held, this repeats every frame; only one direction applies per frame,
		// checked in the order up, down, left, right.
		if( Input.GetKey( KeyCode.UpArrow ) ){
			map_controller.flick_up();
		}
		else if( Input.GetKey( KeyCode.DownArrow ) ){
			map_controller.flick_down();
		}
		else if( Input.GetKey( KeyCode.LeftArrow ) ){
			map_controller.flick_left();
		}
		else if( Input.GetKey( KeyCode.RightArrow ) ){
			map_controller.flick_right();
		}
	}

	private void OnPress(bool isDown)
	{
		if( isDown ){
			dragging = true;
			drag_start_point = UICamera.lastEventPosition;
			// A release more than 0.2 s after the press is not a flick, because FlickOff clears
			// dragging. An earlier press's FlickOff is cancelled first.
			CancelInvoke("FlickOff");
			Invoke("FlickOff",0.2f);
		}else{
			if( dragging ){
				// dx and dy are start minus end, so a negative dx means the finger moved right.
				float		dx = drag_start_point.x - UICamera.lastEventPosition.x;
				float		dy = drag_start_point.y - UICamera.lastEventPosition.y;
				// The larger axis wins, and ties go to horizontal; moves under 5 units on that
				// axis are ignored.
				if( Mathf.Abs(dx) >= Mathf.Abs(dy) ){
					if( Mathf.Abs(dx) >= 5.0f ){
						if( dx < 0.0f ){
							map_controller.flick_right();
						}else{
							map_controller.flick_left();
						}
					}
				}else{
					if( Mathf.Abs(dy) >= 5.0f ){
						if( dy < 0.0f ){
							map_controller.flick_up();
						}else{
							map_controller.flick_down();
						}
					}
				}
			}
			dragging = false;
		}
	}

	private void FlickOff()
	{
		dragging = false;
	}
}
