using UnityEngine;

/// <summary>
/// The aim marker over a zombie. PlayerController shows it by activating it when the zombie
/// becomes the target.
/// </summary>
public class TargetIconController : MonoBehaviour
{
    /// <summary>
    /// Takes the marker away when its zombie dies or stops being the target.
    /// </summary>
    public void OnDead()
    {
        gameObject.SetActive(false);
    }
}
