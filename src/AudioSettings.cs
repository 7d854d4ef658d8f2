/*
 * Keeps this object's AudioSource volume equal to the GameController's volume slider. It sets the
 * volume once in Awake and then copies it again every frame.
 */
using UnityEngine;

public class AudioSettings : MonoBehaviour
{
    private GameController gController;
    private AudioSource aSource;

    private void Awake()
    {
        gController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        aSource = GetComponent<AudioSource>();
        aSource.volume = gController.volumeSlider.value;
    }

    private void Update()
    {
        aSource.volume = gController.volumeSlider.value;
    }
}
