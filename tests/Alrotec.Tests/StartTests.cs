using System.IO;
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
            GameObject.Find("Canvas/WebSocket").GetComponent<WebSocket>().domain = "ws://localhost:" + manager.WebSocketPort;
            Text received = GameObject.Find("Canvas/RecieveText").GetComponent<Text>();
            for (int i = 0; i < 200 && !received.text.Contains("propertychanges"); i++) { Engine.RunFrame(); Thread.Sleep(10); }

            Assert.Contains("<property object='Volume' value='10'>", received.text);
        }
        finally
        {
            Object.Destroy(GameObject.Find("Canvas"));
            Engine.RunFrame();
            manager.Stop();
        }
    }
}
