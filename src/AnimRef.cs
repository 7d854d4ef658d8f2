/*
 * Forwards Explosion and OnShake calls to the assigned GameController, the second one through its
 * camera controller.
 */
using UnityEngine;

public class AnimRef : MonoBehaviour
{
    public GameController gController;
    private void Start()
    {

    }

    public void Explosion()
    {
        gController.ExplosionCrate();
    }

    public void OnShake()
    {
        gController.cameraController.OnShake();
    }
}
