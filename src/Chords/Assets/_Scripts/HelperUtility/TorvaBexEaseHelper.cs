/*
 * Empty component: it has no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

public class TorvaBexEaseHelper : MonoBehaviour
{

}
