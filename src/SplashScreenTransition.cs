using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mitosis;

/// <summary>
/// First scene. It sends new players to a custom intro when one is set, and everyone else to the
/// MiderelApp scene.
/// </summary>
public class SplashScreenTransition : MonoBehaviour
{
    public string CustomIntroSceneName = string.Empty;

	void Awake ()
	{
        Debug.Log("[Robin]Splash screen hit, first place where C# could be hit.");
        // Marks the start of the timed app-load funnel event before any scene change.
        FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("00100_app_load");

        // If the player data file does not exist, go to the CustomIntroSceneName instead.
        // The CustomIntroSceneName should be reserved for special cases where we don't want the player to go into a default 1st play.
        // Once the scene is clean up on exit, the first place we hit is miderel app.
        if (!string.IsNullOrEmpty(CustomIntroSceneName) && // We actually have a specified place to get brought to first
            !PlayerDataManager.DoesPlayerDataFileExist()) // We don't have a save file, new player
        {
            SceneManager.LoadScene(CustomIntroSceneName);
        }
        else
        {
            // If its a returning player or there is no custom intro screen, kick in the default stream.
            StartCoroutine(DoSplashTransition());
        }

    }

    IEnumerator DoSplashTransition()
    {
        // Wait till the splash screen draws once before beginning. This similar with what PawsInitializer did to ensure the splash screen appears before continuing.
        yield return new WaitForEndOfFrame();
        // Two end-of-frame waits so the splash is drawn at least once before loading begins.
        yield return new WaitForEndOfFrame();

        Debug.Log("[Robin]Starting to load Miderel App");
        // Additive loading keeps the splash scene visible until it is unloaded below.
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync("MiderelApp", LoadSceneMode.Additive);

        while (!asyncOp.isDone)
        {
            yield return null;
        }

        Debug.Log("[Robin] Miderel App finished loadings, unload splash screen");
        yield return new WaitForEndOfFrame();
        // Two more frames pass before unloading, so the new scene is drawn first.
        yield return new WaitForEndOfFrame();
        // The name must match the splash scene's name, or the unload fails.
        asyncOp = SceneManager.UnloadSceneAsync("SplashScreenTransition");

        while (!asyncOp.isDone)
        {
            yield return null;
        }

        // Clean up the Initializer is already handled in PawsInitializer

        Debug.Log("[Robin] Splash Screen unloadd");
    }
}
