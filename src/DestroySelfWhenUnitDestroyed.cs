/*
 * Destroys its own GameObject once the assigned unit is destroyed or unset.
 */
using System;
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
    public class DestroySelfWhenUnitDestroyed : MonoBehaviour
	{
		private void Update()
		{
			if (this.unit == null)
			{
				UnityEngine.Object.Destroy(this.gameObject);
			}
		}

		public Unit unit;
	}
}
