/*
 * A ScriptableObject asset, created from the Assets Create menu, holding endpoint URLs and a pass
 * code. Transcriber reads the transcription, local and analysis endpoints and the pass code, and
 * it picks the analysis endpoint by scene name. TelemetryManager reads the telemetry endpoint and
 * the pass code.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SecretsConfig", menuName = "Secrets/ Configuration")]
public class SecretsConfig : ScriptableObject
{
    [Header("Transcription Service")]
    public string transcribeEndpoint = "YOUR_TRANSCRIBE_ENDPOINT_HERE";
    public string analysisEndpointMacbeth = "YOUR_MACBETH_ANALYSIS_ENDPOINT_HERE";
    public string analysisEndpointCapulet = "YOUR_CAPULET_ANALYSIS_ENDPOINT_HERE";
    public string localEndpoint = "YOUR_LOCAL_ENDPOINT_HERE";
    public string telemetryEndpoint = "YOUR_TELEMETRY_ENDPOINT_HERE";
    public string passCode = "YOUR_PASSCODE_HERE";

    [Header("Advisor Service")]
    public string adviceEndpointMacbeth = "YOUR_MACBETH_ADVICE_ENDPOINT_HERE";
    public string adviceEndpointCapulet = "YOUR_CAPULET_ADVICE_ENDPOINT_HERE";
}
