// Stand-in for NativeWebSocket's WebSocket on ClientWebSocket: received messages wait in a queue
// until DispatchMessageQueue raises them.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WebSocket
    {
        private readonly Uri uri;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        public WebSocket(string url) => uri = new Uri(url);

        public event Action OnOpen;
        public event Action<string> OnError;
        /// <summary>
        /// OnClose carries System.Net.WebSockets' WebSocketCloseStatus here, where NativeWebSocket
        /// passes its own WebSocketCloseCode.
        /// </summary>
        public event Action<WebSocketCloseStatus> OnClose;
        public event Action<byte[]> OnMessage;

        // Opens, then receives until the connection ends; a failure raises OnError, every end OnClose.
        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
                OnOpen?.Invoke();
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    var received = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                    if (received.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, received.Count);
                    if (!received.EndOfMessage) continue;
                    messages.Enqueue(message.ToArray());
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke(socket.CloseStatus ?? WebSocketCloseStatus.Empty);
        }

        public async Task SendText(string message)
        {
            await sending.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            finally
            {
                sending.Release();
            }
        }

        public async Task Close()
        {
            try
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
        }

        public void DispatchMessageQueue()
        {
            while (messages.TryDequeue(out var bytes)) OnMessage?.Invoke(bytes);
        }
    }
}
