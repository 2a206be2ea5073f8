/*
 * Holds a TargetTeam value; its Awake and Update run no code.
 */
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	public class Gaurdian_Angel : MonoBehaviour
	{
		private void Awake()
		{
		}

		private void Update()
		{
		}

		public Team TargetTeam;
	}
}
