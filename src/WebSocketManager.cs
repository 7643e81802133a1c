/*
 * Tracks remote progress over a WebSocket: StartWebSocketProgress launches a coroutine that
 * connects, then reads text messages of the form current/total and reports a percentage and an ETA
 * through the two callbacks until the server closes, sends complete, or a receive faults. Tasks
 * are polled once per frame rather than awaited, so the callbacks run on Unity's main thread. The
 * webSocket and isListening fields are shared with CloseConnection.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class WebSocketManager : MonoBehaviour
{
    private ClientWebSocket webSocket;
    private bool isListening;

    public void StartWebSocketProgress(string clientId, int general, Action<int?, int?, string> updateProgressCallback, Action<string, string, string> updateEtaCallback)
    {
        StartCoroutine(ConnectWebSocketCoroutine(clientId, general , updateProgressCallback, updateEtaCallback));
    }

    private IEnumerator ConnectWebSocketCoroutine(string clientId, int general, Action<int?, int?, string> updateProgressCallback, Action<string, string, string> updateEtaCallback)
    {
        webSocket = new ClientWebSocket();
        Uri serverUri = new Uri("ws" + AccountManager.ApiBaseUrl.Substring(4) + "/ICSD/ws/" + clientId);
        Task connectTask = webSocket.ConnectAsync(serverUri, CancellationToken.None);

        while (!connectTask.IsCompleted)
        {
            yield return null;
        }

        // Ends here, with the socket disposed, when the connect did not leave it Open.
        if (webSocket.State != WebSocketState.Open)
        {
            // Exception is null unless the connect faulted, hence the null-conditional.
            Debug.LogError($"Failed to connect to {serverUri}, state: {webSocket.State}, {connectTask.Exception?.GetBaseException().Message}");
            yield return CloseConnection();
            yield break;
        }

        isListening = true;
        float startTime = 0f;
        int packetsReceived = 0;
        bool firstPacketReceived = false;

        while (webSocket.State == WebSocketState.Open && isListening)
        {
            ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);
            Task<WebSocketReceiveResult> receiveTask = webSocket.ReceiveAsync(buffer, CancellationToken.None);

            while (!receiveTask.IsCompleted)
            {
                yield return null;
            }

            // IsFaulted is checked first so Result is never read from a faulted task, which would
            // throw.
            if (receiveTask.IsFaulted || receiveTask.Result.MessageType == WebSocketMessageType.Close)
            {
                Debug.LogWarning("WebSocket closed or received close signal from server.");
                yield return CloseConnection();
                yield break;
            }

            int messageLength = receiveTask.Result.Count;
            // Only the first Count bytes of the fresh 1024-byte buffer are decoded.
            string message = System.Text.Encoding.UTF8.GetString(buffer.Array, 0, messageLength);

            // Handle "complete" message
            if (message == "complete")
            {
                Debug.Log("Server indicated execution is complete.");
                yield return CloseConnection();
                yield break;
            }
            try
            {
                // Counted before parsing, so a message that fails to parse still counts toward the
                // average.
                packetsReceived++;

                string[] parts = message.Split("/");
                int currentPacket = int.Parse(parts[0]);
                int totalPackets = int.Parse(parts[1]);
                float percentage = (float)currentPacket * 100 / totalPackets;

                // For 30/120 this reports 25; general passes through as the callback's first
                // value.
                updateProgressCallback(general, Mathf.RoundToInt(percentage), "Traitement discord");

                // The first packet only starts the clock and reports the count, since an average
                // needs at least one interval.
                if (!firstPacketReceived)
                {
                    firstPacketReceived = true;
                    startTime = Time.time; // Initialize time for ETA calculations
                    updateEtaCallback($"{currentPacket}/{totalPackets} paquets", "", "");
                    continue;
                }

                float elapsedTime = Time.time - startTime;
                // Divides by intervals, not packets: first packet at 10 s and fourth at 16 s gives
                // 6 / 3 = 2 s per packet.
                float averagePacketTime = elapsedTime / (packetsReceived - 1); // Time per packet
                // InvariantCulture keeps a point separator, so 2 prints as 2.00 on any locale.
                string averageTimePerPacketFormatted = averagePacketTime.ToString("F2", CultureInfo.InvariantCulture);

                // Calculate ETA
                int remainingPackets = totalPackets - currentPacket;
                // With 30/120 at 2 s each, 90 * 2 = 180 s, shown as 3m 00s. Hours count as minutes,
                // so 3700 s displays as 61m 40s.
                float eta = remainingPackets * averagePacketTime;
                TimeSpan etaTime = TimeSpan.FromSeconds(eta);

                // Format ETA as mm:ss
                string formattedEta = $"{(int)etaTime.TotalMinutes:D1}m {etaTime.Seconds:D2}s";

                string progressMessage =
                    $"Progress: {currentPacket}/{totalPackets} paquets. " +
                    $"ETA: {formattedEta} ({averageTimePerPacketFormatted}s/paquet)";
                Debug.Log(progressMessage);

                updateEtaCallback($"{currentPacket}/{totalPackets} paquets", $"{formattedEta} restant", $"{averageTimePerPacketFormatted}s/paquet");
            }
            catch (Exception e)
            {
                // A malformed message is logged and skipped; listening goes on.
                Debug.LogError($"Failed to parse progress message '{message}': {e.Message}");
            }
        }
    }

    /// <summary>
    /// Sends a normal close only while still Open, otherwise just disposes; clearing isListening
    /// and nulling the field leave no live socket behind.
    /// </summary>
    private IEnumerator CloseConnection()
    {
        isListening = false;

        if (webSocket != null && webSocket.State == WebSocketState.Open)
        {
            Task closeTask = webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing connection", CancellationToken.None);
            while (!closeTask.IsCompleted)
            {
                yield return null;
            }
        }

        webSocket?.Dispose();
        webSocket = null;
    }
}
