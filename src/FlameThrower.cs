using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	/// <summary>
	/// Each shot adds one second of flame, capped at 5 seconds, and the flame burns that time down
	/// while firing.
	/// </summary>
	public class FlameThrower : MonoBehaviour
	{
		private void Awake()
		{
			this.rangeWeapon = base.GetComponent<RangeWeapon>();
			this.rangeWeapon.shootEvent.AddListener(() => this.Increase());
			foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
			{
				// Only child particle systems named "Fire (1)" are driven; renaming them in the
				// prefab turns the flame off.
				bool flag = particleSystem.gameObject.name == "Fire (1)";
				if (flag)
				{
					particleSystem.emissionRate = 400f;
				}
			}
		}

		private void Increase()
		{
			this.More++;
			bool flag = this.More > 5f;
			if (flag)
			{
				this.More = 5f;
			}
		}

		private void Update()
		{
			// While More is above zero the flame is activated once and burns More down every
			// frame; once it runs out, the flame is stopped once.
			bool flag = this.More > 0f;
			if (flag)
			{
				if (this.CurrentMode == FlameThrower.Modes.Stop) this.SetActive();
				this.More -= Time.deltaTime;
				foreach (ParticleSystem particleSystem in base.gameObject.GetComponentsInChildren<ParticleSystem>())
				{
					bool flag2 = particleSystem.gameObject.name == "Fire (1)";
					if (flag2)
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
				bool flag = particleSystem.gameObject.name == "Fire (1)";
				if (flag)
				{
					particleSystem.Play();
				}
			}
			// DelayEvent children named "SetActive" and "Disable" are fired on activation and on
			// stop; both names must match the prefab exactly.
			foreach (DelayEvent delayEvent in base.gameObject.GetComponentsInChildren<DelayEvent>())
			{
				bool flag2 = delayEvent.gameObject.name == "SetActive";
				if (flag2)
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
				bool flag = particleSystem.gameObject.name == "Fire (1)";
				if (flag)
				{
					particleSystem.Stop();
				}
			}
			foreach (DelayEvent delayEvent in base.gameObject.GetComponentsInChildren<DelayEvent>())
			{
				bool flag2 = delayEvent.gameObject.name == "Disable";
				if (flag2)
				{
					delayEvent.Go();
				}
			}
		}

		public RangeWeapon rangeWeapon;

		public bool STOP;

		public FlameThrower.Modes CurrentMode;

		public float More = 0f;

		public enum Modes
		{
			Active,
			Stop
		}
	}
}
