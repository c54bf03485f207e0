/*
 * Builds the game's Japanese interface text: fixed messages, a short monster summary taken from
 * the loaded monster table, and labels for monster types and item numbers. The monster functions
 * index ma2Global.mc_monsters directly, so they need Awake to have loaded it and the caller to
 * pass a valid index.
 */
using UnityEngine;


public class ma2Text : MonoBehaviour {

    /// <summary>
    /// Each message function returns a fixed string, and \n splits it onto two lines in the text
    /// window.
    /// </summary>
    public static string get_work_msg_1() {
        return "世直し仕事をどんどんやって\n民を助け実力をつけましょう！"; 
    }

    public static string get_work_msg_2() {
        return "お見事な仕事ぶりでした！\nさあ　次の仕事が待ってますぞ";
    }

    public static string get_work_msg_3() {
        return "この宿の仕事は一通り終わりました\n再度やってみることもできますぞ！";
    }

    public static string get_work_msg_4() {
        return "おつかれさまでした。\nさ、おつぎの世直し仕事は何になさいますかな？";
    }

    public static string get_helper_full_message() {
        return "助っ人の空きがありません。\n先に助っ人をはずしてください。";
    }

    // めも　 各モンスターのテキストだけ(名前の次の　テキストウインドウ内）に表示されるもの
    public static string get_monster_text_1(int mon_ix) {
        // Attack stars use the cutoffs 50, 100, 150 and 200, and defense stars use 50, 70, 100 and
        // 130. For example, attack 120 gives ★★★, while defense 120 gives ★★★★.
        string monster_type_string = ma2Text.get_monster_type_name(ma2Global.mc_monsters.inner[mon_ix].mon_type);

        string ap_str;
        if (ma2Global.mc_monsters.inner[mon_ix].attack_pow < 50) {
            ap_str = "★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].attack_pow < 100) {
            ap_str = "★★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].attack_pow < 150) {
            ap_str = "★★★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].attack_pow < 200) {
            ap_str = "★★★★";
        } else {
            ap_str = "★★★★★";
        }

        string dp_str;
        if (ma2Global.mc_monsters.inner[mon_ix].defence_pow < 50) {
            dp_str = "★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].defence_pow < 70) {
            dp_str = "★★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].defence_pow < 100) {
            dp_str = "★★★";
        } else if (ma2Global.mc_monsters.inner[mon_ix].defence_pow < 130) {
            dp_str = "★★★★";
        } else {
            dp_str = "★★★★★";
        }

        return
            "タイプ：" + monster_type_string + "\n" +
            "攻撃力：" + ap_str + "\n" +
            "防御力：" + dp_str;
    }

    public static string get_monster_text_2(int mon_ix) {
        // Returns the monster's stored description unchanged.
        return 
            ma2Global.mc_monsters.inner[mon_ix].info_text;
    }

    public static string get_monster_type_name(ma2Global.MonsterType which) {
        string ret_str = "";
        switch (which) {
        case ma2Global.MonsterType.ichi:
            ret_str = "一か八か";
            break;
        case ma2Global.MonsterType.attack_up:
            ret_str = "攻撃UP";
            break;
        case ma2Global.MonsterType.attack_down:
            ret_str = "攻撃DOWN";
            break;
        case ma2Global.MonsterType.defence_down:
            ret_str = "防御DOWN";
            break;
        case ma2Global.MonsterType.freeze:
            ret_str = "金縛り";
            break;
        case ma2Global.MonsterType.heal:
            ret_str = "回復";
            break;
        case ma2Global.MonsterType.normal:
            ret_str = "ノーマル";
            break;
        // Any value outside the enum gets the same label as normal.
        default:
            ret_str = "ノーマル";
            break;
        }
        return ret_str;
    }

	// 
	// テクテクアイテムを出力するような時に使われる
	//
	public static string get_item_name(int itemnumber) 
	{
		// 0 is the coin, 1 to 10 are souls (8 to 10 only as the generic 魂), and 11 to 19 are
		// materials. 20 and 47 give the generic material label, 48 the generic soul, and 30 and 31
		// match VirtualItemType heal and power. Any other number, such as 25 or a negative one,
		// gives アイテム.
		switch (itemnumber) {
		case 0:		//小判
			return "小判";

		case 1:
			return "こねこ魂";
		
		case 2:
			return "やせねこ魂";
		
		case 3:
			return "かいねこ魂";
		
		case 4:
			return "ボスねこ魂";
		
		case 5:
			return "まねきねこ魂";

		case 6:
			return "おおとら魂";
		
		case 7:
			return "らいおん魂";

		case 8:		
			return "魂";
		
		case 9:		
			return "魂";
		
		case 10:		
			return "魂";
		
		case 11:		//エドヒノキ
			return "エドヒノキ";			
		
		case 12:		//カリカリ石
			return "カリカリ石";
		
		case 13:		//マンチカ銅
			return "マンチカ銅";

		case 14:		//ベンガル鉄
			return "ベンガル鉄";
		
		case 15:
			return "アビシニア鋼";
		
		case 16:
			return "ヒマラヤ金";
		
		case 17:
			return "ニャーハルコン";
		
		case 18:
			return "ニャンクリスタル";
		
		case 19:
			return "キャトニウム";
		
		case 20:
			return "素材";
                                           		
		case 30:		//'回復'アイテムの表示
			return "回復";

		case 31:
			return "成敗フォース";

		case 48:		// '魂'表示
			return "魂";

		case 47:
			return "素材";

		default:
			return "アイテム";

        }// end of switch

    } // end of get_item_name


} // end of class
