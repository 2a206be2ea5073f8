/*
 * Sets the root unit's max and current health to positive infinity in Awake. CurseofBinding checks
 * for this component before capping infinite health.
 */
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.GameMode;

namespace OBNETO
{
	public class Immortality : MonoBehaviour
	{
		private void Awake()
		{
			this.transform.root.GetComponentInChildren<Unit>().data.maxHealth = float.PositiveInfinity;
			this.transform.root.GetComponentInChildren<Unit>().data.health = float.PositiveInfinity;
        }

		public GameObject GaurdianAngel;

		public bool CanBeDestroyed = true;
	}
}
