/*
 * Turns a range weapon into a sustained flame. Each shot adds one second of fuel, capped at five,
 * and Update burns that fuel down in frame time. While fuel is above zero the mode switches to
 * Active once, playing the particle systems named "Fire (1)" and firing DelayEvents named
 * "SetActive". When fuel runs out, Stop halts those particles and fires the DelayEvents named
 * "Disable".
 */
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	public class FlameThrower : MonoBehaviour
	{
		private void Awake()
		{
			this.rangeWeapon = base.GetComponent<RangeWeapon>();
			this.rangeWeapon.shootEvent.AddListener(() => this.Increase());
			foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
			{
				if (particleSystem.gameObject.name == "Fire (1)")
				{
					// The emission rate is raised once at Awake, only on the systems with this
					// exact name.
					particleSystem.emissionRate = 400f;
				}
			}
		}

		private void Increase()
		{
			// For example, 4.5 seconds left plus a shot gives 5.5, which is clamped back to 5.
			this.More++;
			if (this.More > 5f)
			{
				this.More = 5f;
			}
		}

		private void Update()
		{
			// While More is above zero the flame is activated once and burns More down every
			// frame; once it runs out, the flame is stopped once.
			if (this.More > 0f)
			{
				if (this.CurrentMode == FlameThrower.Modes.Stop) this.SetActive();
				// Subtracting deltaTime makes More a count of seconds, so a full load of 5 burns
				// for about five seconds.
				this.More -= Time.deltaTime;
				foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
				{
					if (particleSystem.gameObject.name == "Fire (1)")
					{
						particleSystem.Play();
					}
				}
			}
			else if (this.CurrentMode == FlameThrower.Modes.Active)
			{
				this.Stop();
			}
		}

		private void SetActive()
		{
			this.CurrentMode = FlameThrower.Modes.Active;
			foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
			{
				if (particleSystem.gameObject.name == "Fire (1)")
				{
					particleSystem.Play();
				}
			}
			foreach (DelayEvent delayEvent in base.gameObject.GetComponentsInChildren<DelayEvent>())
			{
				if (delayEvent.gameObject.name == "SetActive")
				{
					delayEvent.Go();
				}
			}
		}

		private void Stop()
		{
			this.CurrentMode = FlameThrower.Modes.Stop;
			foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
			{
				if (particleSystem.gameObject.name == "Fire (1)")
				{
					particleSystem.Stop();
				}
			}
			foreach (DelayEvent delayEvent in base.gameObject.GetComponentsInChildren<DelayEvent>())
			{
				if (delayEvent.gameObject.name == "Disable")
				{
					delayEvent.Go();
				}
			}
		}

		public RangeWeapon rangeWeapon;

		public bool STOP;

		/// <summary>
		/// A new component starts as Active, the enum's zero value, so the first Update without
		/// fuel calls Stop once.
		/// </summary>
		public FlameThrower.Modes CurrentMode;

		public float More = 0f;

		public enum Modes
		{
			Active,
			Stop
		}
	}
}
