/*
 * Links a Move_DemonRage with the InfiniteParticle it spawns, stored in ip.
 */
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
    public class GaryListner : MonoBehaviour
	{
		public InfiniteParticle ip;

		public Move_DemonRage DR;
	}
}
