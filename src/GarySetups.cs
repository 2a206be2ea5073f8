/*
 * Static helpers for the other components. Fastmat builds a flat, non-glossy single-color
 * material, and TurnParticleblack swaps every material on a particle renderer for black ones.
 * GaryFlames uses both to turn a fireball's idle, trail and explosion particles black after a
 * short delay. MakeNotWeapon strips weapon, animation and cost components from an object.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
    public class GarySetups : MonoBehaviour
    {
        public static Material Fastmat(Color color, bool isParticle = false)
        {
            Material material;
            if (!isParticle)
            {
                material = new Material(Shader.Find("Standard"));
            }
            else
            {
                // If creating the material from the first shader name throws, the same name
                // without the space is tried.
                try
                {
                    material = new Material(Shader.Find("Particles/Standard Surface"));
                }
                catch (Exception)
                {
                    material = new Material(Shader.Find("Particles/StandardSurface"));
                }
            }
            material.color = color;
            // _Glossiness is the Standard shader's smoothness; zero gives a matte surface.
            material.SetFloat("_Glossiness", 0f);
            return material;
        }

        public static void TurnParticleblack(ParticleSystemRenderer p)
        {
            int num = 0;
            // Unity's renderer.materials returns a copy of the array, so the copy is filled and
            // then given back to the renderer.
            Material[] materials = p.materials;
            foreach (Material material in materials)
            {
                // Every slot is replaced, so the renderer keeps the same number of materials, all
                // black.
                materials[num] = Fastmat(Color.black, false);
                num++;
            }
            p.materials = materials;
        }

        public static async Task GaryFlames(GameObject fireball)
        {
            // Waits 50 ms before reading the hierarchy. The fireball must contain ObjectTransform,
            // then the named particle prefab, then Mid, with the three fire children under Mid.
            await Task.Delay(50);
            Transform ObjectTransform = fireball.transform.Find("ObjectTransform");
            Transform fireballParticles = ObjectTransform.Find("p_Fireball_1 Prefabs_VB(Clone)");
            Transform Mid = fireballParticles.Find("Mid");
            Transform Fire_Idle = Mid.Find("Fire_Idle");
            Transform Fire_Trail = Mid.Find("Fire_Trail");
            Transform Fire_Explo = Mid.Find("Fire_Explo");
            // The renderer first gets an Unlit/Color material, then TurnParticleblack replaces
            // every slot with a black Standard material.
            Fire_Idle.GetComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Unlit/Color"));
            GarySetups.TurnParticleblack(Fire_Idle.GetComponent<ParticleSystemRenderer>());
            // After renaming, the fire children no longer match these names, so a second call on
            // the same fireball finds nothing.
            Fire_Idle.name = "Blck_fire_Idle";
            Fire_Trail.GetComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Unlit/Color"));
            GarySetups.TurnParticleblack(Fire_Trail.GetComponent<ParticleSystemRenderer>());
            Fire_Trail.name = "Blck_fire_Trail";
            Fire_Explo.GetComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Unlit/Color"));
            GarySetups.TurnParticleblack(Fire_Explo.GetComponent<ParticleSystemRenderer>());
            Fire_Explo.name = "Blck_fire_Explo";
        }

        /// <summary>
        /// Only the first component of each type found under temp is removed, and Unity destroys it
        /// at the end of the frame.
        /// </summary>
        public static void MakeNotWeapon(GameObject temp)
        {
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<GOSLMA>());
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<MeleeWeapon>());
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<Weapon>());
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<WeaponItem>());
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<WeaponForceAnimation>());
            UnityEngine.Object.Destroy(temp.GetComponentInChildren<Cost>());
        }
    }
}
