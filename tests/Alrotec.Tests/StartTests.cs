/*
 * Runs the OpencapTest scene against an in-process Manager stub. It checks that the scene's
 * WebSocket receives property changes, including one long multi-byte value, and that the link
 * closes when the Manager stops.
 */
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void OpencapTestSceneShowsWhatTheManagerSends()
    {
        var manager = new MedialonManager.ManagerServer(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml"));
        manager.Start(-1, 0);
        try
        {
            Engine.LoadScene(Path.Combine(System.AppContext.BaseDirectory, "OpencapTest.scene"));
            WebSocket client = GameObject.Find("Canvas/WebSocket").GetComponent<WebSocket>();
            // Points the client at the stub's WebSocket port before any frame runs.
            client.domain = "ws://localhost:" + manager.WebSocketPort;
            Text received = GameObject.Find("Canvas/RecieveText").GetComponent<Text>();
            // Polls up to 200 frames, 10 ms apart, until the first property change arrives.
            for (int i = 0; i < 200 && !received.text.Contains("propertychanges"); i++) { Engine.RunFrame(); Thread.Sleep(10); }

            Assert.Contains("<property object='Volume' value='10'>", received.text);

            string title = new string('é', 1500);   // the event takes several reads, and a character falls across two of them
            manager.SetVariable("Title", title);
            for (int i = 0; i < 200 && !received.text.Contains("é"); i++) { Engine.RunFrame(); Thread.Sleep(10); }
            Assert.Contains("<property object='Title' value='" + title + "'>", received.text);

            manager.Stop();   // the Manager closes the link: the scene answers its close
            for (int i = 0; i < 200 && client.clientWebSocket.State != WebSocketState.Closed; i++) { Engine.RunFrame(); Thread.Sleep(10); }
            Assert.Equal(WebSocketState.Closed, client.clientWebSocket.State);
        }
        finally
        {
            // Removes the scene's root, runs one frame and stops the stub, in case the test failed
            // before it got that far.
            Object.Destroy(GameObject.Find("Canvas"));
            Engine.RunFrame();
            manager.Stop();
        }
    }
}
