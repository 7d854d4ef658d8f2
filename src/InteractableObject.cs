/*
 * Builds this object's visual from a model prefab at an anchor, unless closeGo is set, and keeps
 * its animator and a hidden particle effect for other code to use.
 */
using UnityEngine;
using UnityEngine.UI;




public class InteractableObject : MonoBehaviour
{
    public GameObject model;
    public Transform pos;
    public GameObject effect;
    public Animator anim;
    public float missionProgress;
    public bool closeGo;


    private void Start()
    {
        if (closeGo) return;
        var go = Instantiate(model, pos.position, pos.rotation, pos);
        if (go.GetComponentInChildren<ParticleSystem>()) effect = go.GetComponentInChildren<ParticleSystem>().gameObject;
        anim = go.GetComponent<Animator>();
        if (effect) effect.SetActive(false);
    }
}
