/*
 * Steers a companion object, such as the one Jotaro spawns, on each physics step. When the owner's
 * target is within 7 units and time is not stopped, it moves to 2.4 units in front of the target,
 * faces it, and lets ContinuesPunchs punch. With no target it falls back to 2 units behind the
 * owner's main rig and stops punching.
 */
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	public class GoInfrontofUnitEnemy : MonoBehaviour
	{
        /// <summary>
        /// Jotaro must be assigned before the first physics step, since every branch reads it.
        /// </summary>
        public bool Attack = false;

        public float speed = 0.5f;

        public Quaternion offset = new Quaternion(0f, 0f, 0f, 0f);

        public Vector3 posnoY = default(Vector3);

        public Unit Jotaro;

        public Transform target;

		private void FixedUpdate()
		{
			if (this.Jotaro.data.targetMainRig != null)
			{
				// While the owner has stopped time and has a target, the object is left where it
				// is.
				if (!this.Jotaro.gameObject.GetComponent<Jotaro>().IstimeStoped)
				{
					if (Vector3.Distance(this.Jotaro.data.targetMainRig.transform.position, this.Jotaro.data.mainRig.transform.position) < 7f)
					{
						base.GetComponent<ContinuesPunchs>().Stoppunchs = false;
						this.target = this.Jotaro.data.targetMainRig.transform;
						Vector3 vector = this.target.position + this.target.forward * 2.4f;
						// speed is a distance per physics step, not per second, and MoveTowards
						// never overshoots the goal point.
						base.transform.position = Vector3.MoveTowards(base.transform.position, vector, this.speed);
						// Using its own height for the look point keeps LookAt from tilting the
						// object up or down.
						this.posnoY = new Vector3(this.target.position.x, base.transform.position.y, this.target.position.z);
						base.transform.LookAt(this.posnoY);
					}
					else
					{
						base.GetComponent<ContinuesPunchs>().Stoppunchs = true;
						this.target = this.Jotaro.data.mainRig.transform;
						Vector3 vector2 = this.target.position + this.target.forward * -2f;
						base.transform.position = Vector3.MoveTowards(base.transform.position, vector2, this.speed);
						this.posnoY = new Vector3(this.target.position.x, base.transform.position.y, this.target.position.z);
						base.transform.LookAt(this.posnoY);
					}
				}
			}
			else
			{
				base.GetComponent<ContinuesPunchs>().Stoppunchs = true;
				this.target = this.Jotaro.data.mainRig.transform;
				Vector3 vector3 = this.target.position + this.target.forward * -2f;
				base.transform.position = Vector3.MoveTowards(base.transform.position, vector3, this.speed);
				this.posnoY = new Vector3(this.target.position.x, base.transform.position.y, this.target.position.z);
				base.transform.LookAt(this.posnoY);
			}
		}
	}
}
