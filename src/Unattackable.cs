/*
 * Declares an empty MonoBehaviour that adds no behaviour to objects.
 */
using UnityEngine;

namespace OBNETO;
public class Unattackable: MonoBehaviour
{

}
