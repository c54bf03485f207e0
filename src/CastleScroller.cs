/*
 * Lets the player drag the castle vertically. NGUI drag events move castle_base by each delta,
 * clamped to limits that depend on the floor count. After release, Update replays the last delta,
 * shrunk by 0.95 each frame, until it is 1 or less. Presses are passed to CastleController.
 */
using UnityEngine;

public class CastleScroller : MonoBehaviour {

    CastleController controller;
    GameObject m_castle_base;


    Vector2 remain_delta;

    bool dragging;




	// Use this for initialization.
	void Start () {

        controller = GameObject.Find("CastleController").GetComponent<CastleController>();

        m_castle_base = GameObject.Find("castle_base");

        dragging = false;
    }
	
	// Update is called once per frame.
	void Update () {



        // 減衰率 0.95 で 惰性による移動処理。
     
        if (!dragging)     {

            if (remain_delta.y != 0)
            {
                
                remain_delta.y *= 0.95f;

                if (Mathf.Abs(remain_delta.y) > 1)
                {
                    OnDrag(remain_delta);
                }
                else
                {
                    remain_delta.y = 0;
                }
            }
		}
			
    }





    void OnDragStart() {

        dragging = true;
    }






    void OnDrag(Vector2 delta) {


        remain_delta = delta;


        const int START_Y = -488;
        

        // The lower limit drops 160 per floor: with 5 floors it is -688. With 2 floors it is -208,
        // above START_Y, so the second clamp wins and the view stays at -488.
        int END_Y    = START_Y - 160 * ma2Global.pref.cur_castle_floors + 600;



        Vector3 pos = m_castle_base.transform.localPosition;

        float new_y = pos.y + delta.y;





        if (new_y < END_Y)
        {
            new_y = END_Y;
        }

        if (new_y > START_Y)
        {
            new_y = START_Y;
        }



        m_castle_base.transform.localPosition = new Vector3(pos.x, new_y,  pos.z);
    }




    void OnDragEnd() {

        dragging = false;

    }




	void OnPress(bool isDown) {

        if (isDown) {
            controller.OnTapScroller();
        }
    }






}
