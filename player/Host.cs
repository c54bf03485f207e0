/*
 * Runs the game's scenes without their scene files and drives them from text commands, printing
 * what happens to the given writer. When a scene loads, Build creates that scene's listed
 * components on new inactive objects, wires the named buttons to their methods, and fills null
 * inspector fields by reflection. It then hides the objects that start hidden and activates the
 * components. Execute parses each command into a method call, tap, touch, drag, key, click, wait
 * or query, and always follows it with one Engine.Step. Exceptions thrown by game code are
 * collected by Guard into Engine.Errors, and Step prints each new one once. Start must run before
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player {

/// <summary>
/// The engine's part the missing scenes would do: builds each scene from a table, fires the
/// animation events, and turns typed commands into the user's taps, printing what happens.
/// </summary>
public class Host {

	/// <summary>
	/// Splits on spaces and drops empty entries, so S("") is an empty array; scenes with no hidden
	/// objects are written that way.
	/// </summary>
	static string[] S(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries);

	/// <summary>Scene → components (activated in this order) and objects that start hidden.</summary>
	static readonly Dictionary<string, (string[] components, string[] hidden)> Scenes = new() {
		["scn_title"]   = (S("ma2Global TitleController ChangeAtlasRef0005"), S("m_credit_bg")),
		["scn_desc"]    = (S("ma2Global DescController"), S("")),
		["scn_route"]   = (S("ma2Global RouteController AdfurikunMovieRewardUtility"), S("m_confirm_message_panel")),
		["scn_castle"]  = (S("ma2Global CastleController CastleScroller CC2_MonsterMessage CC3_Works"),
			S("m_work_cover m_works_cover m_MonsterMessageCover m_ConfirmExtendCover m_help_list_cover m_mon_cover m_buki_cover m_item_list_cover m_status_cover")),
		["scn_map"]     = (S("ma2Global MapController Toucher Flicker"), S("m_status_cover m_got_item_list_cover m_spr_work_finished")),
		["scn_battle"]  = (S("ma2Global BattleController BattleCamera AdfurikunMovieRewardUtility"), S("m_pause_panel")),
		["scn_develop"] = (S("ma2Global scn_develop_script"), S("")),
	};

	/// <summary>Field → object it is bound to (PANEL/.../NAME), where the names or places differ.</summary>
	static readonly Dictionary<string, string> Aliases = new() {
		["m_scroll_panel"] = "m_scroll_view", ["m_work_cover"] = "m_works_cover",
		["m_btn_2_kaji_upgrade"] = "btn_2_kaji_upgrade", ["m_toucher"] = "Toucher",
		["m_debug_text"] = "DebugText", ["m_ConfirmExtendMessage"] = "m_ConfirmExtendCover/Msg_panel/m_ConfirmExtendMessage",
	};

	/// <summary>Scene → the buttons that the code names and shows, hides or disables, each under the panel
	/// that shows it, and the method its onClick calls: BUTTON or PANEL/.../BUTTON = METHOD.</summary>
	static readonly Dictionary<string, string[]> Buttons = new() {
		["scn_title"]   = S("b_start_new=new_btn b_start_continue=start_btn b_credit=credit_btn b_desc=desc_btn " +
			"DbugReturnToDevelop=b_return_to_develop_scene m_credit_bg/credit_bgm=b_bgm_onoff m_credit_bg/credit_se=b_se_onoff"),
		["scn_route"]   = S("DbugReturnToDevelop=b_return_to_develop_scene m_b_battle=start_battle m_b_work=start_work " +
			"m_confirm_message_panel/m_confirm_b_money=player_choose_money m_confirm_message_panel/m_confirm_b_movie=player_choose_movie " +
			"m_confirm_message_panel/m_confirm_b_cancel=player_choose_cancel m_confirm_message_panel/m_confirm_b_ok=close_network_error_dialog"),
		["scn_castle"]  = S("DbugReturnToDevelop=b_return_to_develop_scene add_floor=add_castle_floor " +
			"m_ConfirmExtendCover/Msg_panel/Msg_Yes=ConfirmExtendDoit m_btn_1_work=works_show m_btn_2_kaji=show_buki_list " +
			"btn_2_kaji_upgrade=show_buki_list m_btn_3_mon=Tap_Bottom_Button_Monster m_btn_4_status=status_show " +
			"m_btn_5_itemlist=item_list_show m_works_cover/btn_1=works_tap_1 m_works_cover/btn_2=works_tap_2 " +
			"m_mon_cover/mon_helper_btn=mon_to_helper_button m_mon_cover/mon_helper_remove_btn=mon_helper_remove_button " +
			"m_buki_cover/mon_up=buki_b_do_up m_buki_cover/Tab1=buki_list_tab_1 m_buki_cover/Tab2=buki_list_tab_2 " +
			"m_buki_cover/Tab3=buki_list_tab_3 m_buki_cover/Tab4=buki_list_tab_4 m_help_list_cover/Tab1=help_list_tab_1 " +
			"m_help_list_cover/Tab2=help_list_tab_2 m_help_list_cover/Tab3=help_list_tab_3 m_help_list_cover/Tab4=help_list_tab_4 " +
			"m_item_list_cover/Tab1=item_list_tab_1 m_item_list_cover/Tab3=item_list_tab_3"),
		["scn_map"]     = S("btn_recover=tap_recover_button message_panel/Msg_Yes=yes_btn message_panel/Msg_No=no_btn " +
			"Deb-SPow+10=spow_plus10_for_debug Deb-TemaEnd=finish_job_now_for_debug"),
		["scn_battle"]  = S("DbugReturnToDevelop=b_return_to_develop_scene debug_kaidou_end=debug_kaidou_finish " +
			"g_OK_button=click_ok_button g_Retry_button=click_retry_button g_no_retry_button=click_akirame_button " +
			"g_Akirameru_button=click_akirame_button g_AddRoom_button=click_add_room_button b_run=tap_on_run_btn " +
			"b_heal=tap_on_heal_btn b_helper=tap_on_help_btn m_pause_button=b_pause " +
			"g_helper_window/g_helper_attack_btn=tap_on_helper_attack_button g_helper_window/g_helper_return_btn=tap_on_helper_return_button " +
			"g_helper_window/g_helper_h1=tap_on_helper_1_button g_helper_window/g_helper_h2=tap_on_helper_2_button " +
			"g_helper_window/g_helper_h3=tap_on_helper_3_button g_helper_window/g_helper_h4=tap_on_helper_4_button " +
			"g_helper_window/g_helper_h5=tap_on_helper_5_button"),
	};

	/// <summary>
	/// Static so that a later Start, even on another Host, can remove the previous dialog handler
	/// before adding its own; otherwise each dialog would be printed once per Start.
	/// </summary>
	static Action<string, string> dialog_hook;

	readonly TextWriter output;
	/// <summary>
	/// Components made by Build, across all scenes so far. Destroyed ones compare equal to null
	/// under Unity; they are pruned at the next Build and skipped by Live and call.
	/// </summary>
	readonly List<Component> created = new();
	/// <summary>
	/// Button object to the method its onClick calls, for the current scene only; cleared at each
	/// Build. An object listed twice keeps the last method.
	/// </summary>
	readonly Dictionary<GameObject, string> wired = new();
	/// <summary>
	/// Index of the first entry in Engine.Errors not yet printed.
	/// </summary>
	int errors_seen;
	/// <summary>
	/// Set by Build when a frame loads a scene. Execute reads it to give the new scene one more
	/// frame before input.
	/// </summary>
	bool loaded;

	public Host(TextWriter output) { this.output = output; }

	void W(string s) => output.WriteLine(s);

	/// <summary>
	/// Up to three decimals with trailing zeros dropped, in invariant culture: 2 gives "2", 0.5
	/// gives "0.5", 1.23456 gives "1.235".
	/// </summary>
	static string N(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

	/// <summary>
	/// Keeps every printed value on one output line; null prints as empty.
	/// </summary>
	static string Esc(string s) => (s ?? "").Replace("\n", "\\n");

	static T One<T>(GameObject go) where T : Component => go.GetComponents<T>().FirstOrDefault();

	T Live<T>() where T : Component => created.OfType<T>().FirstOrDefault(c => c != null);

	/// <summary>
	/// Build must be subscribed before LoadScene so that it also handles the first scene. The first
	/// Step lets the load happen; the second is the extra frame a newly loaded scene gets before
	/// input, as in Execute.
	/// </summary>
	public void Start(string scene) {
		Engine.Reset();
		created.Clear();
		errors_seen = 0;
		SceneManager.sceneLoaded += Build;
		Application.onOpenURL += url => W("open url: " + url);
		if (dialog_hook != null) DialogManager.onShow -= dialog_hook;
		dialog_hook = (title, message) => W("dialog: " + title + (message == "" ? "" : " / " + message));
		DialogManager.onShow += dialog_hook;
		Animator.onHalfPlayed += AnimationEvent;
		// Sets the state that follows step_back and frame_out.
		Animator.nextStates["step_back"] = "neko_idle2";
		Animator.nextStates["frame_out"] = "idle2";
		SceneManager.LoadScene(scene);
		Step();
		Step();
	}

	/// <summary>
	/// Clears loaded first, so after the step it tells only whether this frame loaded a scene. The
	/// loop prints only the first line of each new error, so a stack trace takes one line and no
	/// error is printed twice.
	/// </summary>
	void Step() {
		loaded = false;
		Engine.Step();
		for (; errors_seen < Engine.Errors.Count; errors_seen++)
			W("error: " + Engine.Errors[errors_seen].Split('\n')[0].TrimEnd());
	}

	void Build(Scene scene, LoadSceneMode mode) {
		W("scene: " + scene.name);
		loaded = true;
		created.RemoveAll(c => c == null);
		// A scene missing from the table only prints its name and gets nothing built.
		if (!Scenes.TryGetValue(scene.name, out var def)) return;
		var made = new List<Component>();
		foreach (string name in def.components) {
			// Looked up first in the assembly that holds ma2Global, then in the one that holds
			// GameObject.
			Type t = typeof(ma2Global).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType(name);
			if (t == null) { W("missing component: " + name); continue; }
			var go = new GameObject(name);
			// Made inactive before AddComponent so that, under Unity's rules, the component's
			// Awake and OnEnable wait until activation, after buttons and fields are set up.
			go.SetActive(false);
			made.Add(go.AddComponent(t));
		}
		wired.Clear();
		// Scenes without an entry, such as scn_desc, wire no buttons.
		foreach (string button in Buttons.GetValueOrDefault(scene.name, S(""))) {
			var at = At(button.Split('=')[0]);
			string method = button.Split('=')[1];
			// The handler must be a public parameterless method on one of this scene's new
			// components; the first component in table order that has it is the target.
			var target = (MonoBehaviour)made.First(c => c.GetType().GetMethod(method, Type.EmptyTypes) != null);
			at.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
			wired[at] = method;
		}
		// Only public or [SerializeField] fields still null are filled, as the inspector would
		// fill them. Values a component set itself are kept.
		foreach (var c in made)
			foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && Bind(f, made) is object v)
					f.SetValue(c, v);
		// Hiding comes after wiring and binding because the path lookups start from
		// GameObject.Find, which finds only active objects.
		foreach (string name in def.hidden) GameObject.Find(name).SetActive(false);
		if (scene.name == "scn_route")
			GameObject.Find("m_scroll_view").transform.Find("Grid").GetComponent<UIGrid>().cellWidth = 640;
		// Activation follows the table's component order, so ma2Global wakes before each scene's
		// controller.
		foreach (var c in made) c.gameObject.SetActive(true);
		created.AddRange(made);
	}

	/// <summary>The object at PANEL/.../NAME, made where the scene has none.</summary>
	static GameObject At(string path) {
		string[] names = path.Split('/');
		var at = GameObject.Find(names[0]).transform;
		foreach (string child in names.Skip(1)) at = at.Find(child);
		return at.gameObject;
	}

	/// <summary>What the scene's inspector would have set in the field, or null to leave it.</summary>
	static object Bind(FieldInfo f, List<Component> made) {
		Type t = f.FieldType;
		if (!typeof(UnityEngine.Object).IsAssignableFrom(t)) return null;
		var mine = made.FirstOrDefault(c => c.GetType() == t);
		if (mine != null) return mine;
		string name = Aliases.TryGetValue(f.Name, out var alias) ? alias : f.Name;
		if (t == typeof(GameObject)) return At(name);
		if (!typeof(Component).IsAssignableFrom(t)) return Resources.Load(f.Name, t);
		var go = At(name);
		return go.GetComponents<Component>().FirstOrDefault(t.IsInstanceOfType) ?? go.AddComponent(t);
	}

	/// <summary>The clips' animation events: the first name up the parent chain decides.</summary>
	void AnimationEvent(Animator animator, string state) {
		var bc = Live<BattleController>();
		if (bc == null) return;
		for (var t = animator.transform; t != null; t = t.parent) {
			if (t.name.StartsWith("neko")) {
				if (state == "attack") { bc.neko_SE_katana(); bc.neko_hit(); }
				else if (state == "attack_critical" || state == "attack_critical2") { bc.neko_SE_kaisin(); bc.neko_hit(); }
				else if (state == "walk_in") bc.neko_SE_threat();
				return;
			}
			if (t.name.StartsWith("monster")) { if (state == "attack") bc.monster_hit(); return; }
			if (t.name.StartsWith("helper")) { if (state == "attack") bc.helper_hit(); return; }
		}
	}

	/// <summary>Runs one command, then one frame; false for quit. A scene loaded by the last frame first
	/// gets its Start frame, as in Unity before the user can touch it.</summary>
	public bool Execute(string line) {
		// A null separator splits on any whitespace.
		string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0) return true;
		if (a[0] == "quit") return false;
		// Gives a scene loaded by the previous command's frame its first frame before the new
		// input.
		if (loaded) Step();
		try {
			Run(a);
		} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException) {
			Help();
		}
		// Every command, even one that only prints, is followed by exactly one frame.
		Step();
		return true;
	}

	void Help() => W("commands: call METHOD [ARG] | tap NAME [N] | touch NAME X Y | drag NAME DX DY | key up|down|left|right | click | wait SECONDS | show NAME [N] | ui | scene | quit");

	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	void Run(string[] a) {
		GameObject go;
		switch (a[0]) {
		case "call":
			// If the method is wired to buttons in this scene and every one of them refuses a tap,
			// each refusal is printed and nothing is called. call then acts as a tap would, and
			// goes ahead if at least one button can be tapped or the method is wired to none.
			var buttons = wired.Where(w => w.Key != null && w.Value == a[1]).Select(w => w.Key).ToList();
			if (buttons.Count > 0 && buttons.All(b => Refusal(b) != null)) {
				foreach (var b in buttons) W(Refusal(b));
				break;
			}
			// The first live component, in creation order, with a public instance method of that
			// name and one parameter per extra word runs it. Each parameter is converted from
			// a[2]; for example, "call set_persentage_label 0.5" passes the float 0.5.
			foreach (var c in created.Where(x => x != null)) {
				var m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.FirstOrDefault(x => x.Name == a[1] && x.GetParameters().Length == a.Length - 2);
				if (m == null) continue;
				object[] args = m.GetParameters().Select(p => Convert.ChangeType(a[2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
				W("call " + c.GetType().Name + "." + a[1] + "(" + string.Join(", ", args) + ")");
				Guard(() => m.Invoke(c, args));
				return;
			}
			W("no method " + a[1] + " with " + (a.Length - 2) + " argument(s) in this scene");
			break;
		case "tap":
			// The optional number picks among objects of the same name: 1 is the second.
			if ((go = Pick(a[1], a.Length > 2 ? int.Parse(a[2]) : 0)) != null && Tappable(go)) { W("tap " + string.Join(" ", a.Skip(1))); Click(go); }
			break;
		case "touch":
			var at = new Vector2(F(a[2]), F(a[3]));
			if ((go = Pick(a[1], 0)) != null && Tappable(go)) {
				W("touch " + a[1] + " at (" + a[2] + ", " + a[3] + ")");
				// Set before the click so handlers that read NGUI's last event position see X, Y.
				UICamera.lastEventPosition = at;
				Click(go);
			}
			break;
		case "drag":
			float dx = F(a[2]), dy = F(a[3]);
			if ((go = Pick(a[1], 0)) != null && Tappable(go)) {
				W("drag " + a[1] + " by (" + a[2] + ", " + a[3] + ")");
				// The drag starts from the last event position. The messages go in NGUI's order:
				// press, drag start, drag, drag end, release. The position moves by the delta
				// before OnDrag, so handlers see the end point.
				Vector2 from = UICamera.lastEventPosition, delta = new Vector2(dx, dy);
				Guard(() => {
					go.SendMessage("OnPress", true);
					go.SendMessage("OnDragStart");
					UICamera.lastEventPosition = new Vector2(from.x + dx, from.y + dy);
					go.SendMessage("OnDrag", delta);
					go.SendMessage("OnDragEnd");
					go.SendMessage("OnPress", false);
				});
			}
			break;
		case "key":
			// An unknown direction throws FormatException, which Execute answers with the help
			// text.
			Input.HoldKeyForFrame(a[1] switch {
				"up" => KeyCode.UpArrow, "down" => KeyCode.DownArrow, "left" => KeyCode.LeftArrow,
				"right" => KeyCode.RightArrow, _ => throw new FormatException() });
			W("key " + a[1]);
			break;
		case "click":
			Input.ClickForFrame();
			W("click");
			break;
		case "wait":
			float s = F(a[1]);
			W("wait " + a[1] + " s");
			// Runs the given seconds; Execute's Step then adds one more frame.
			Engine.RunSeconds(s);
			break;
		case "show":
			if ((go = Pick(a[1], a.Length > 2 ? int.Parse(a[2]) : 0)) != null) W(Describe(go));
			break;
		case "ui":
			// Lists only objects active in the hierarchy and not faded. Every wired object has the
			// UIButton that Build added.
			foreach (var o in Engine.AllObjects().Where(o => o.activeInHierarchy && !Faded(o))) {
				foreach (var l in o.GetComponents<UILabel>())
					if (l.enabled && !string.IsNullOrEmpty(l.text)) W("label " + o.name + ": " + Esc(l.text));
				foreach (var sp in o.GetComponents<UISprite>())
					if (sp.enabled && !string.IsNullOrEmpty(sp.spriteName)) W("sprite " + o.name + ": " + sp.spriteName);
				if (wired.TryGetValue(o, out string calls))
					W("button " + o.name + ": " + calls + (One<UIButton>(o).isEnabled ? " enabled" : " disabled"));
			}
			break;
		case "scene":
			W("scene: " + SceneManager.GetActiveScene().name);
			break;
		default:
			Help();
			break;
		}
	}

	/// <summary>The N-th object of that name, hidden ones counted, without creating one.</summary>
	GameObject Pick(string name, int n) {
		// Engine.AllObjects also yields hidden objects, so hidden ones are counted in N.
		var go = Engine.AllObjects().Where(o => o.name == name).Skip(n).FirstOrDefault();
		if (go == null) W("no object " + name + (n > 0 ? " " + n : ""));
		return go;
	}

	/// <summary>Why the user cannot tap the object, or null when they can.</summary>
	static string Refusal(GameObject go) {
		var b = One<UIButton>(go);
		if (!go.activeInHierarchy) return go.name + " is hidden and cannot be tapped";
		if (Faded(go)) return go.name + " is faded out and cannot be tapped";
		if (b != null && !b.isEnabled) return go.name + " is disabled";
		return null;
	}

	/// <summary>Off the screen as NGUI has it: its own alpha or a parent's is below 0.001 (a widget's alpha,
	/// else the value its TweenAlpha holds).</summary>
	static bool Faded(GameObject go) {
		for (var t = go.transform; t != null; t = t.parent)
			if ((One<UIRect>(t.gameObject)?.alpha ?? One<TweenAlpha>(t.gameObject)?.value ?? 1f) < 0.001f) return true;
		return false;
	}

	bool Tappable(GameObject go) {
		string refusal = Refusal(go);
		if (refusal != null) W(refusal);
		return refusal == null;
	}

	/// <summary>
	/// Runs the UIButton's onClick delegates when it has some; otherwise sends OnClick as a plain
	/// message to the object's other handlers.
	/// </summary>
	void Click(GameObject go) {
		var b = One<UIButton>(go);
		Guard(() => {
			if (b != null && b.onClick != null && b.onClick.Count > 0) EventDelegate.Execute(b.onClick);
			else go.SendMessage("OnClick");
		});
	}

	/// <summary>An exception in the game's code is logged and play goes on, as in Unity.</summary>
	static void Guard(Action act) {
		try {
			act();
		} catch (Exception e) {
			Engine.Errors.Add((e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString());
		}
	}

	/// <summary>
	/// One line: name, active or hidden, then label, sprite, button state, colour, local position
	/// and audio as present. The colour comes from a SpriteRenderer when there is one, else from
	/// the UIWidget.
	/// </summary>
	string Describe(GameObject go) {
		var parts = new List<string> { go.name + ":", go.activeInHierarchy ? "active" : "hidden" };
		var label = One<UILabel>(go);
		if (label != null) parts.Add("label \"" + Esc(label.text) + "\"");
		var sprite = One<UISprite>(go);
		if (sprite != null) parts.Add("sprite " + sprite.spriteName + " alpha " + N(sprite.alpha) + " fill " + N(sprite.fillAmount));
		var button = One<UIButton>(go);
		if (button != null) parts.Add(button.isEnabled ? "enabled" : "disabled");
		var sr = One<SpriteRenderer>(go);
		var widget = One<UIWidget>(go);
		if (sr != null || widget != null) {
			Color c = sr != null ? sr.color : widget.color;
			parts.Add("color (" + N(c.r) + ", " + N(c.g) + ", " + N(c.b) + ", " + N(c.a) + ")");
		}
		Vector3 p = go.transform.localPosition;
		parts.Add("pos (" + N(p.x) + ", " + N(p.y) + ", " + N(p.z) + ")");
		var audio = One<AudioSource>(go);
		if (audio != null)
			parts.Add("audio " + (audio.clip != null ? audio.clip.name : "none") + (audio.isPlaying ? " playing" : " stopped") + (audio.loop ? " loop" : ""));
		return string.Join(" ", parts);
	}
}

}
