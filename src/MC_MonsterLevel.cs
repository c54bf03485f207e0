/*
 * Asset wrapping one flat short array; the type imposes no grouping.
 */
using UnityEngine;

public class MC_MonsterLevel : ScriptableObject {

	// レベルアップ必要アイテム（必要数、部位、必要アイテムのレベル）
	public short[] needs_item;
}
