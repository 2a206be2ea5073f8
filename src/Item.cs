/*
 * Tags an object with a name and one of six item kinds.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
	public string name;

	public Item.kind Kind;

	public enum kind
	{
		Weapon,
		Cloth,
		Skill,
		Unit,
		Projectile,
		Other
	}
}
