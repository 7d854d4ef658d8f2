/*
 * Loads the Game scene in the background and shows an eased progress number.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;




public class Loader : MonoBehaviour
{
    public Text loadText;
    private float shownProgress;




    private void Start()
    {
        StartCoroutine(LoadYourAsyncScene());
    }


    IEnumerator LoadYourAsyncScene()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("Game");
        while (!asyncLoad.isDone)
        {
            shownProgress = Mathf.MoveTowards(shownProgress, asyncLoad.progress, Time.deltaTime * 3);
            // The value is rounded and then offset by 10, so a progress of 0.5 reads 60 and 0.9
            // reads 100.
            loadText.text = "loading " + (System.Math.Round(shownProgress, 2) * 100 + 10);
            yield return null;
        }
    }
}
