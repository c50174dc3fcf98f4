/*
 * Runs whenever ClientDataStorage raises its static OnSetProfile event: the component keeps the
 * profile, builds a hardware summary from SystemInfo and starts a coroutine that asks ipwho.is for
 * the public IP and location. Both results are written to the two text fields, which show in the
 * inspector, and to the log. The event is handled only while the component is enabled, and the
 * context menu entry runs the same collection by hand.
 */
using UnityEngine;
using UnityEngine.Networking;
using VContainer;
using System.Collections;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Shared.DataStorage;

public class QuestDataCollector : MonoBehaviour
{
    [Header("Data Output")]
    public ProfileData PlayerProfile;
    [TextArea(3, 6)] public string metaDeviceInfo;
    [TextArea(3, 6)] public string networkLocationInfo;

    [Inject] private ClientDataStorage _clientDataStorage;
    private void OnEnable()
    {
        // The event is static, so the matching removal in OnDisable keeps a disabled or destroyed
        // component from still being called.
        ClientDataStorage.OnSetProfile += OnSetProfile;
    }
    private void OnDisable()
    {
        ClientDataStorage.OnSetProfile -= OnSetProfile;
    }
    
    private void OnSetProfile(ProfileData profileData)
    {
        PlayerProfile = profileData;
        StartCollect();
    }

    [ContextMenu("Collect")]
    private void StartCollect()
    {
        CollectDeviceInfo();
        // Device info is set at once, but network info arrives only when the request finishes, so
        // right after this call networkLocationInfo may still hold an older value.
        StartCoroutine(GetPublicIPAndLocation());
    }

    private void CollectDeviceInfo()
    {
        string deviceName = SystemInfo.deviceName;
        string model = SystemInfo.deviceModel;
        string uniqueID = SystemInfo.deviceUniqueIdentifier;
        string os = SystemInfo.operatingSystem;

        metaDeviceInfo = $"Device: {deviceName} ({model})\nID: {uniqueID}\nOS: {os}";
        Debug.Log("Hardware Info:\n" + metaDeviceInfo);
    }

    IEnumerator GetPublicIPAndLocation()
    {
        string url = "https://ipwho.is/";
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // On a failed request the field holds the error text, while a parse failure below
                // only logs and leaves the field as it was.
                networkLocationInfo = "Error: " + webRequest.error;
                Debug.LogError("IP Fetch Failed: " + webRequest.error);
            }
            else
            {
                try
                {
                    var data = JsonUtility.FromJson<IpWhoIsResponse>(webRequest.downloadHandler.text);
                    // A response with no connection object gives the ISP as "Unknown".
                    string isp = data.connection != null ? data.connection.isp : "Unknown";
                    
                    networkLocationInfo = $"IP: {data.ip}\nCity: {data.city}\nRegion: {data.region}\nCountry: {data.country}\nISP: {isp}";
                    Debug.Log("Network Info:\n" + networkLocationInfo);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("JSON Parse Error: " + e.Message);
                }
            }
        }
    }
}
