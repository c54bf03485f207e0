/*
 * Turns a click on this object into a grid cell in blk_main's local space and passes it to
 * MapController.grid_was_touched.
 */
using UnityEngine;

public class Toucher : MonoBehaviour {
	MapController	map_controller;
	GameObject		blk_main;

	// Use this for initialization
	void Start () {
		map_controller = GameObject.Find("MapController").GetComponent<MapController>();
		blk_main       = GameObject.Find("blk_main");
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnClick(){
		Vector3 world_pos   = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastEventPosition);
		Vector3 local_pos   = blk_main.transform.InverseTransformPoint(new Vector3(world_pos.x, world_pos.y, 0));

		// Cells are 80 units wide with the corner at -280, e.g. local (-250, 30) gives cell (0,
		// 3); truncation also maps up to 79 units below the corner to cell 0.
		int x         = (int)(local_pos.x + 280f) / 80;
		int y         = (int)(local_pos.y + 280f) / 80;

		map_controller.grid_was_touched(x, y);
	}

	void OnPress(bool isDown){
	}

	void OnDrag(Vector2 delta){
	}
}
