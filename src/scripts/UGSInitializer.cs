using Unity.Services.Core;
using Unity.Services.UserReporting;
using UnityEngine;
using System.Threading.Tasks; // Required for async/await

/// <summary>
/// Singleton that handles the initialization of Unity Gaming Services (UGS).
/// Must exist in the boot scene for User Reporting to function.
/// </summary>
public class UGSInitializer : MonoBehaviour
{
    private static UGSInitializer instance;

    public static bool ServicesInitialized { get; private set; } = false;

    /// <summary>
    /// async void: Awake returns at the await, so other scripts can run before ServicesInitialized
    /// becomes true. Exceptions are caught below.
    /// </summary>
    async void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // Duplicates already in the scene are destroyed by the first instance to run Awake.
            foreach (UGSInitializer other in FindObjectsByType<UGSInitializer>(FindObjectsSortMode.None))
            {
                if (other == this) continue; // This one holds the singleton; the others are the duplicates
                Debug.LogWarning("Multiple UGSInitializer instances found. Destroying the duplicate.");
                Destroy(other.gameObject);
            }
            // The static flag outlives scene loads, so initialization runs at most once per
            // successful start.
            if (!ServicesInitialized)
            {
                try
                {
                    await UnityServices.InitializeAsync();
                    ServicesInitialized = true;
                    Debug.Log("Unity Gaming Services Initialized.");
                }
                catch (System.Exception e)
                {
                    // On failure the flag stays false, and FeedbackManager falls back to console
                    // logging.
                    Debug.LogError($"Failed to initialize Unity Gaming Services: {e.Message}");
                }
            }
        }
        else if (instance != this)
        {
            Debug.LogWarning("UGSInitializer instance already exists. Destroying this duplicate.");
            Destroy(gameObject);
        }
    }
}
