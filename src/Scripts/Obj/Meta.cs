/*
 * Unity component that holds one MetaObj on a GameObject.
 */
using UnityEngine;

public class Meta : MonoBehaviour
{
    public MetaObj metaObj;
}
