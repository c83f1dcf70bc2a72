/*
 * Connects a UI to a WebSocket server at the configured address: on Start it connects, sends a
 * connect command and then loops receiving, showing each complete message in recieveText.
 * SendMessageToServer sends the current text of the input field. Both the connect command and user
 * messages pass through sendLock, so only one SendAsync is pending on the socket at a time. The
 * socket is created in Awake, before Start uses it.
 */
using System;
using System.Net.WebSockets;
using UnityEngine;
using UnityEngine.UI;


public class WebSocket : MonoBehaviour
{
    public string domain = "ws://localhost:8765";

    public ClientWebSocket clientWebSocket;

    public Text recieveText;
    public Text input;

    int count;
    System.Threading.SemaphoreSlim sendLock = new System.Threading.SemaphoreSlim(1, 1); // the socket takes one send at a time

    private void Awake()
    {
        this.clientWebSocket = new ClientWebSocket();
    }

    private void OnDestroy()
    {
        this.clientWebSocket.Abort(); // the receive loop ends with the component
    }

    private void Start()
    {
        this.SetupWebClient();
    }

    private void Update()
    {
        if (clientWebSocket.State == WebSocketState.Open)
        {

        }
    }

    /// <summary>
    /// async void, so no exception reaches the caller; a failed connect or receive ends in the
    /// catch and is only logged.
    /// </summary>
    public async void SetupWebClient()
    {
        try
        {
            Uri uri = new Uri(domain);
            await this.clientWebSocket.ConnectAsync(uri, System.Threading.CancellationToken.None);
            if (clientWebSocket.State == WebSocketState.Open)
            {
                var bytesToSend = new System.ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes("<opencap type='command'> <connect netid='mopencapapi' timeout='50' user='' password='' sharedgroup='Group1' acceptevents='1' protocolversion='1.1' /> </opencap>"));
                // The connect command takes the lock like any user send, so once the socket is
                // open the two cannot overlap.
                await sendLock.WaitAsync();
                await this.clientWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                sendLock.Release();
                var message = new System.IO.MemoryStream(); // the parts of one message
                while (true)
                {
                    // A fresh 1024-byte buffer for each read; longer messages arrive in several
                    // parts, which the MemoryStream joins until EndOfMessage.
                    var bytesReceived = new System.ArraySegment<byte>(new byte[1024]);
                    WebSocketReceiveResult result = await this.clientWebSocket.ReceiveAsync(bytesReceived, System.Threading.CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) // the server closed the link: answer it and stop receiving
                    {
                        await this.clientWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None);
                        return;
                    }
                    // Only the first result.Count bytes of the buffer hold data.
                    message.Write(bytesReceived.Array, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    Debug.Log(System.Text.Encoding.UTF8.GetString(message.ToArray()));
                    string responseMessage = System.Text.Encoding.UTF8.GetString(message.ToArray());
                    // Emptied so the next message starts from nothing.
                    message.SetLength(0);
                    // The whole decoded message replaces the label text.
                    recieveText.text = responseMessage;
                }

            }
            Debug.Log("Connected");

        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed" + e.Message);
        }
    }

    public void SendMessageToServer()
    {
        this.SendWebMessage(input.text);
    }
    /// <summary>
    /// Does nothing unless the socket is open, so a message sent before the connection is up is
    /// dropped.
    /// </summary>
    private async void SendWebMessage(string _msg)
    {
        if (clientWebSocket.State == WebSocketState.Open)
        {
            System.ArraySegment<byte> containerToSend = new System.ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(_msg));
           await sendLock.WaitAsync(); // a second send waits for the first
           await this.clientWebSocket.SendAsync(containerToSend, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
           sendLock.Release();
        }
    }
}
