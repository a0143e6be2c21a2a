using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Quasatia
{
    /// <summary>
    /// The online game's link between a host and its clients: plain TCP lines, read each frame.
    /// A client says "JOIN name"; the host makes it a character and tells of bots that leave
    /// with "BOTREMOVED name".
    /// </summary>
    public class NetworkManager
    {
        private Engine _engine;
        private TcpListener _listener;
        private List<TcpClient> _clients = new List<TcpClient>();
        private TcpClient _server;
        private long _nextID;

        public NetworkManager(Engine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// The host listens on the port the settings give.
        /// </summary>
        public void ServerStart()
        {
            _listener = new TcpListener(IPAddress.Any, _engine.ScreenManager.GameConfig.Port);
            _listener.Start();
        }

        public void ClientStart(string Host)
        {
            _server = new TcpClient();
            _server.Connect(Host, _engine.ScreenManager.GameConfig.Port);
            Send(_server, "JOIN " + (_engine.ScreenManager.CurrentProfile ?? "Player"));
        }

        /// <summary>
        /// The clients are told that the bot left.
        /// </summary>
        public void ServerBotRemoved(Character C)
        {
            foreach (TcpClient client in _clients)
                Send(client, "BOTREMOVED " + C.Name);
        }

        /// <summary>
        /// Takes new clients and the lines that have come in.
        /// </summary>
        public void Update()
        {
            if (_listener != null)
            {
                while (_listener.Pending())
                    _clients.Add(_listener.AcceptTcpClient());
                foreach (TcpClient client in _clients.ToArray())
                    foreach (string line in Receive(client))
                        if (line.StartsWith("JOIN "))
                        {
                            Character player = new Character { Name = line.Substring(5), Classname = "DMPlayer" };
                            player.CharacterColorName = ((Play.QuasatiaGame)_engine).AutoSelectTeam();
                            _engine.AddClient(++_nextID, player);
                        }
            }
            if (_server != null)
                foreach (string line in Receive(_server))
                    if (line.StartsWith("BOTREMOVED "))
                        _engine.AddNetworkConsoleText(line.Substring(11) + " removed from game");
        }

        private static void Send(TcpClient client, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private Dictionary<TcpClient, StringBuilder> _pending = new Dictionary<TcpClient, StringBuilder>();

        /// <summary>
        /// The whole lines that have arrived from the other side.
        /// </summary>
        private List<string> Receive(TcpClient client)
        {
            List<string> lines = new List<string>();
            if (!_pending.ContainsKey(client))
                _pending[client] = new StringBuilder();
            StringBuilder pending = _pending[client];
            byte[] buffer = new byte[4096];
            while (client.Available > 0)
                pending.Append(Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)));
            string text = pending.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0)
            {
                lines.Add(text.Substring(0, end));
                text = text.Substring(end + 1);
            }
            pending.Clear().Append(text);
            return lines;
        }
    }
}
