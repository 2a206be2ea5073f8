/*
 * Gives a unit a companion figure and a recurring time stop. awake spawns the companion from
 * Loader.StarPlatinum, waits until the unit's main rig can be used, then places it and attaches
 * steering, punching and a self-destroy tied to the unit. It also makes each companion bone copy
 * the unit's matching bone relative to the torso. loop2 runs StopTime every Time2 seconds,
 * freezing all other units for six seconds and then damaging whoever is queued in DamageQue. The
 * method is spelled awake in lowercase, so Unity does not call it on its own; it must be invoked
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
    public class Jotaro : MonoBehaviour
    {
        public Unit me;

        public float Time = 7f;

        /// <summary>
        /// Seconds between time stops; loop2 waits this long before each one.
        /// </summary>
        public float Time2 = 12f;

        /// <summary>
        /// GoInfrontofUnitEnemy reads this and holds the companion still while it is true.
        /// </summary>
        public bool IstimeStoped = false;

        /// <summary>
        /// Filled from outside; each unit in it is hit when time resumes, and the list is then
        /// emptied.
        /// </summary>
        public List<Unit> DamageQue = new List<Unit>();

        public void awake()
        {
            base.StartCoroutine(this.SpawnStarPlatinum());
            base.StartCoroutine(this.loop2());
        }

        private IEnumerator loop2()
        {
            // StopTime is started without waiting for it to finish. With Time2 at 12 and a 6 s
            // stop, stops begin at 12, 24 and 36 s and never overlap. With Time2 under 6, a new
            // stop would save the already zeroed multipliers.
            yield return new WaitForSeconds(this.Time2);
            base.StartCoroutine(this.StopTime());
            base.StartCoroutine(this.loop2());
            yield break;
        }

        private IEnumerator SpawnStarPlatinum()
        {
            // The companion exists from the first frame, but it is placed only after the wait
            // below.
            GameObject Starplatinum = UnityEngine.Object.Instantiate<GameObject>(Loader.StarPlatinum);
            // WaitUntil checks once per frame until the main rig can be read.
            yield return new WaitUntil(() => this.WaitTellMainrig(this.me.data));
            Starplatinum.transform.position = this.me.data.mainRig.transform.position + this.me.data.mainRig.transform.forward * 1.5f;
            Starplatinum.transform.rotation = Quaternion.identity;
            // The root is halved and Scaler then grows by 1.3, so Scaler's contents end up at 0.65
            // of the prefab size.
            Starplatinum.transform.localScale *= 0.5f;
            Starplatinum.transform.Find("Scaler").rotation = Loader.offset;
            Starplatinum.transform.Find("Scaler").localScale *= 1.3f;
            GoInfrontofUnitEnemy goInfrontofUnitEnemy = Starplatinum.AddComponent<GoInfrontofUnitEnemy>();
            goInfrontofUnitEnemy.Jotaro = this.me;
            Starplatinum.AddComponent<ContinuesPunchs>();
            Starplatinum.AddComponent<DestroySelfWhenUnitDestroyed>().unit = this.me;
            // Removing the timed despawn leaves DestroySelfWhenUnitDestroyed as the only thing
            // that removes the companion.
            UnityEngine.Object.Destroy(Starplatinum.GetComponent<RemoveAfterSeconds>());
            Transform[] bones = Starplatinum.GetComponentInChildren<SkinnedMeshRenderer>().bones;
            for (int i = 0; i < bones.Length; i++)
            {
                // Every bone gets the component, but M_Torso is never matched, so its target stays
                // unset. If names repeat, the last match wins.
                CopyPositionRelativeTo copyPositionRelativeTo = bones[i].gameObject.AddComponent<CopyPositionRelativeTo>();
                foreach (Transform transform in this.me.GetComponent<Landfall.TABS.UnitRig>().boneTransforms)
                {
                    if (bones[i].name == transform.name && bones[i].name != "M_Torso")
                    {
                        copyPositionRelativeTo.target = transform;
                    }
                }
                copyPositionRelativeTo.relativeTarget = this.me.data.torso.Find("M_Torso");
                copyPositionRelativeTo.relativeTo = Starplatinum.transform.Find("Scaler").Find("Armature").Find("M_Torso");
            }
            yield break;
        }

        /// <summary>
        /// Reads and rewrites the main rig's position, and adding zero leaves it unchanged. A null
        /// mainRig throws NullReferenceException, a SystemException, so the method returns false.
        /// </summary>
        private bool WaitTellMainrig(DataHandler dataHandler)
        {
            bool result = false;
            try
            {
                dataHandler.mainRig.transform.position += Vector3.zero;
                result = true;
            }
            catch (SystemException)
            {
                result = false;
            }
            return result;
        }

        private IEnumerator StopTime()
        {
            // Each unit's own multipliers are saved, so each gets its own values back.
            Dictionary<Unit, float> oldStepMultipliers = new Dictionary<Unit, float>();
            Dictionary<Unit, float> oldAnimationMultipliers = new Dictionary<Unit, float>();
            this.IstimeStoped = true;
            foreach (Unit unit in UnityEngine.Object.FindObjectsOfType<Unit>())
            {
                // Only the unit on this same GameObject is spared from the freeze.
                if (unit != this.GetComponent<Unit>())
                {
                    unit.FreezeBody();
                    // The catch ends a unit's setup at its first missing handler; whatever was
                    // saved or zeroed before that stays as it is.
                    try
                    {
                        oldStepMultipliers[unit] = unit.GetComponentInChildren<StepHandler>().multiplier;
                        unit.GetComponentInChildren<StepHandler>().multiplier = 0f;
                        oldAnimationMultipliers[unit] = unit.GetComponentInChildren<AnimationHandler>().multiplier;
                        unit.GetComponentInChildren<AnimationHandler>().multiplier = 0f;
                    }
                    catch (Exception) { }
                }
            }
            // This wait uses scaled game time, unlike the real-time wait in CurseofBinding.
            yield return new WaitForSeconds(6f);
            this.IstimeStoped = false;
            // Units created during the stop have no saved values. For them the lookup throws after
            // UnfreezeBody, and the catch skips the restore.
            foreach (Unit unit in UnityEngine.Object.FindObjectsOfType<Unit>())
            {
                if (unit != this.GetComponent<Unit>())
                {
                    try
                    {
                        unit.UnfreezeBody();
                        unit.GetComponentInChildren<AnimationHandler>().multiplier = oldAnimationMultipliers[unit];
                        unit.GetComponentInChildren<StepHandler>().multiplier = oldStepMultipliers[unit];
                    }
                    catch (Exception) { }
                }
            }
            // Queued damage is applied only after every unit has been restored. Destroyed entries
            // are skipped.
            foreach (Unit unit in this.DamageQue)
            {
                if (unit != null)
                {
                    unit.data.healthHandler.TakeDamage(5f, Vector3.zero, null, DamageType.Default);
                    // The push runs along minus each rig's own forward, so every unit is knocked
                    // backward from where it faces.
                    unit.data.mainRig.AddForce(unit.data.mainRig.transform.forward * -30f, ForceMode.Impulse);
                }
            }
            this.DamageQue.Clear();
            yield break;
        }
    }
}
