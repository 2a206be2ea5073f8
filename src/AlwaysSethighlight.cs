/*
 * Reapplies the color field as the sibling Unit's highlight on every frame.
 */
using OBNETO;
using UnityEngine;

namespace OBNETO
{
    public class AlwaysSethighlight : MonoBehaviour
    {
        public Color color;

        private void Update()
        {
            base.GetComponent<Landfall.TABS.Unit>().SetHighlight(this.color);
        }
    }
}
