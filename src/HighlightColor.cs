/*
 * Applies color as the sibling Unit's highlight once, when Start runs.
 */
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	public class HighlightColor : MonoBehaviour
	{
		private void Start()
		{
			base.GetComponent<Unit>().SetHighlight(this.color);
		}

		public Color color;
	}
}
