// Browser side of WebSocketFromJava.cs (WebGL build): one WebSocket to the Manager's OpenCap WebSocket.
// Messages sent before the socket is open wait in a queue; received messages wait in a queue that C# polls.
mergeInto(LibraryManager.library, {

    WebSocketInit: function (url) {
        var ws = Module.alrotecWs = { socket: new WebSocket(url ? UTF8ToString(url) : "ws://localhost:8765"), recv: [], send: [] };
        ws.socket.onopen = function () {
            while (ws.send.length > 0) ws.socket.send(ws.send.shift());
        };
        ws.socket.onmessage = function (e) {
            ws.recv.push(e.data);
        };
    },

    WebSocketSend: function (message) {
        var ws = Module.alrotecWs;
        var msg = UTF8ToString(message);
        if (ws.socket.readyState === 1) ws.socket.send(msg);
        else ws.send.push(msg);
    },

    // Returns the oldest received message, or null when there is none.
    WebSocketRecv: function () {
        var ws = Module.alrotecWs;
        if (!ws || ws.recv.length === 0) return null;
        var str = ws.recv.shift();
        var size = lengthBytesUTF8(str) + 1;
        var buffer = _malloc(size);
        stringToUTF8(str, buffer, size);
        return buffer;
    },

    CheckConnection: function () {
        return (Module.alrotecWs && Module.alrotecWs.socket.readyState === 1) ? 1 : 0;
    }
});
