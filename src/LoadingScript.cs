/*
 * Loads menuScene in the background while the slider shows progress, holds activation until
 * loading reaches 0.9, then fills the bar and lets the scene switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingScript : MonoBehaviour
{
    public Slider loadingSlider;
    public string menuScene;

    AsyncOperation async;

    private void Start()
    {
        StartCoroutine(LoadingScreen());
    }

    IEnumerator LoadingScreen()
    {
        async = SceneManager.LoadSceneAsync(menuScene);
        async.allowSceneActivation = false;
        while(!async.isDone)
        {
            loadingSlider.value = async.progress;
            // Unity holds progress at 0.9 while activation is off.
            if(async.progress >= 0.9f)
            {
                loadingSlider.value = 1f;
                async.allowSceneActivation = true;
            }
            yield return null;
        }
    }
}
