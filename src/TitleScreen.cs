/*
 * Starts loading the scene at build index 1 in the background but holds its activation until
 * PSDKWrapper.Setup reports done, so the switch waits for that setup. Independently, AppIsReady is
 * called 2.5 seconds after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    [SerializeField] private GameObject stringObject;
    private Collider stringCol;
    private Animator logoAnim;
    private float initialYValue;
    private Vector3 initialPosition;
    private bool stringPicked;
    private AsyncOperation mainMenu;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        mainMenu = SceneManager.LoadSceneAsync(1);
        // With activation disallowed, Unity loads the scene but does not switch to it until the
        // flag becomes true.
        mainMenu.allowSceneActivation = false;
        Tabtale.PSDKWrapper.Setup().Done(() =>
        {
            mainMenu.allowSceneActivation = true;
        });
        yield return new WaitForSeconds(2.5f);
        Tabtale.PSDKWrapper.AppIsReady();

    }
}
