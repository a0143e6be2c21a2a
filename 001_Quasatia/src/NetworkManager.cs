using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Xna.Framework;

namespace Quasatia
{
    /// <summary>
    /// The online game's link between a host and its clients: plain TCP lines, read each frame.
    /// A client says "JOIN name"; the host makes it a character and tells it "LEVEL name fraglimit
    /// timelimit maptime" and "ADD id own class colour name" for each character (own 1 for the
    /// client's), and all its clients of bots that leave with "BOTREMOVED name", and of its match's
    /// console lines with "CONSOLE text". Each object that the match adds once the level runs goes
    /// as "OBJECT id x y vx vy thrower class" (thrower 0 for an object that is not thrown), each
    /// that it takes away as "REMOVE id", and a thrown one that sticks in a character as "HIT id x
    /// y"; a client that joins later gets those so far. Each frame the host sends "STATE id x y
    /// facingleft health state score deaths item" for each character (item the class in hand, -
    /// for none), "TEAMS red blue" with the team scores, and "END" once the match is over; a
    /// client sends "CONTROLS left right up down throw aimx aimy interact", and the host throws
    /// for it on a new press of throw and picks up for it on a new press of interact.
    /// </summary>
    public class NetworkManager
    {
        private Engine _engine;
        private TcpListener _listener;
        private List<TcpClient> _clients = new List<TcpClient>();
        private TcpClient _server;
        private Dictionary<TcpClient, Character> _players = new Dictionary<TcpClient, Character>();
        private long _nextID;
        private List<GameObject> _added = new List<GameObject>();
        private List<string> _objectLines = new List<string>();
        private int _objectLinesSent;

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
            // Each line goes at once, not held back until the last one is acknowledged; the
            // connections it accepts take this too.
            _listener.Server.NoDelay = true;
            _listener.Start();
        }

        public void ClientStart(string Host)
        {
            _server = new TcpClient { NoDelay = true };
            _server.Connect(Host, _engine.ScreenManager.GameConfig.Port);
            Send(_server, "JOIN " + (_engine.ScreenManager.CurrentProfile ?? "Player"));
        }

        /// <summary>
        /// The game screen has gone: the listener stops and the connections close.
        /// </summary>
        public void Stop()
        {
            if (_listener != null)
                _listener.Stop();
            foreach (TcpClient client in _clients)
                client.Close();
            if (_server != null)
                _server.Close();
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
        /// The clients that have joined see the host's console line.
        /// </summary>
        public void ServerConsoleText(string Text)
        {
            foreach (TcpClient client in _players.Keys)
                Send(client, "CONSOLE " + Text);
        }

        /// <summary>
        /// An object that the match added goes to the clients with the next frame, in its flight.
        /// </summary>
        public void ServerObjectAdded(GameObject G)
        {
            _added.Add(G);
        }

        /// <summary>
        /// The clients take the object away; one added since the last frame is never told of.
        /// </summary>
        public void ServerObjectRemoved(GameObject G)
        {
            if (!_added.Remove(G))
                _objectLines.Add("REMOVE " + G.ID);
        }

        /// <summary>
        /// The clients stop their copy of the thrown object where the host's stuck, since their
        /// copy of the character it hit may already be dead and let it fly on. One added since
        /// the last frame goes with its stopped flight.
        /// </summary>
        public void ServerObjectHit(GameObject G)
        {
            if (!_added.Contains(G))
                _objectLines.Add(string.Format(CultureInfo.InvariantCulture, "HIT {0} {1} {2}", G.ID, G.Position.X, G.Position.Y));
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
                            _players[client] = player;
                            Send(client, string.Format(CultureInfo.InvariantCulture, "LEVEL {0} {1} {2} {3}", _engine.Levelname, _engine.FragLimit, _engine.TimeLimit, _engine.MapTime));
                            foreach (Character C in _engine.CharacterList)
                                Send(client, Added(C, C == player));
                            for (int i = 0; i < _objectLinesSent; i++)
                                Send(client, _objectLines[i]);
                            foreach (TcpClient other in _clients)
                                if (other != client)
                                    Send(other, Added(player, false));
                        }
                        else if (line.StartsWith("CONTROLS "))
                        {
                            Character player = _players[client];
                            string[] part = line.Split(' ');
                            player.Controls.left = part[1] == "1";
                            player.Controls.right = part[2] == "1";
                            player.Controls.up = part[3] == "1";
                            player.Controls.down = part[4] == "1";
                            bool throwHeld = player.Controls.throwkey;
                            player.Controls.throwkey = part[5] == "1";
                            player.Controls.CursorX = float.Parse(part[6], CultureInfo.InvariantCulture);
                            player.Controls.CursorY = float.Parse(part[7], CultureInfo.InvariantCulture);
                            if (player.Controls.throwkey && !throwHeld)
                                _engine.Throw(player, new Vector2(player.Controls.CursorX, player.Controls.CursorY));
                            bool interactHeld = player.Controls.interact;
                            player.Controls.interact = part[8] == "1";
                            if (player.Controls.interact && !interactHeld)
                                Pickup(player);
                            player.LastNetResponse = _engine.Time;
                        }
                // The frame's new objects, with the state they have now, and the objects taken away
                // since the last, then its state go to every client in one write.
                foreach (GameObject G in _added)
                {
                    Vector2 velocity = G.Body == null ? Vector2.Zero : G.Body.LinearVelocity;
                    _objectLines.Add(string.Format(CultureInfo.InvariantCulture, "OBJECT {0} {1} {2} {3} {4} {5} {6}",
                        G.ID, G.Position.X, G.Position.Y, velocity.X, velocity.Y, G.Projectile && G.Owner != null ? G.Owner.ID : 0, G.Classfile));
                }
                _added.Clear();
                List<string> frame = _objectLines.GetRange(_objectLinesSent, _objectLines.Count - _objectLinesSent);
                _objectLinesSent = _objectLines.Count;
                foreach (Character C in _engine.CharacterList)
                    frame.Add(string.Format(CultureInfo.InvariantCulture, "STATE {0} {1} {2} {3} {4} {5} {6} {7} {8}",
                        C.ID, C.Position.X, C.Position.Y, C.FacingLeft ? 1 : 0, C.Health, C.State, C.Score, C.Deaths,
                        C.MainInventory.CurrentInvItem == null ? "-" : C.MainInventory.CurrentInvItem.Classfile));
                frame.Add("TEAMS " + _engine.RedScore + " " + _engine.BlueScore);
                if (_engine.EndedGame)
                    frame.Add("END");
                foreach (TcpClient client in new List<TcpClient>(_players.Keys))
                {
                    try
                    {
                        Send(client, string.Join("\n", frame));
                    }
                    // A client that has gone leaves the game with its character.
                    catch (IOException)
                    {
                        _clients.Remove(client);
                        _engine.RemoveEntity(_players[client]);
                        _players.Remove(client);
                    }
                }
            }
            if (_server != null)
            {
                foreach (string line in Receive(_server))
                {
                    string[] part = line.Split(new[] { ' ' }, 6);
                    if (line.StartsWith("CONSOLE "))
                        _engine.AddConsoleText(line.Substring(8));
                    else if (line.StartsWith("BOTREMOVED "))
                    {
                        foreach (Character C in _engine.CharacterList.ToArray())
                            if (C.Name == line.Substring(11))
                                _engine.RemoveEntity(C);
                    }
                    // The level opens as Engine.LoadContent opens it on the host, with the host's limits
                    // and the time its match has run.
                    else if (part[0] == "LEVEL")
                    {
                        _engine.Levelname = part[1];
                        _engine.FragLimit = int.Parse(part[2]);
                        _engine.TimeLimit = int.Parse(part[3]);
                        _engine.OpenLevel();
                        _engine.MapTime = float.Parse(part[4], CultureInfo.InvariantCulture);
                    }
                    else if (part[0] == "ADD")
                        _engine.AddClient(long.Parse(part[1]), new Character { Player = part[2] == "1", Classname = part[3], CharacterColorName = part[4], Name = part[5] });
                    else if (part[0] == "STATE")
                    {
                        long id = long.Parse(part[1]);
                        foreach (Character C in _engine.CharacterList)
                            if (C.NetID == id)
                                Follow(C, line.Split(' '));
                    }
                    else if (part[0] == "TEAMS")
                    {
                        _engine.RedScore = int.Parse(part[1]);
                        _engine.BlueScore = int.Parse(part[2]);
                    }
                    else if (part[0] == "END")
                        _engine.EndedGame = true;
                    // The host's object, under the host's ID; a thrown one flies as its thrower's.
                    else if (part[0] == "OBJECT")
                    {
                        part = line.Split(new[] { ' ' }, 8);
                        GameObject G = new GameObject { ID = int.Parse(part[1]), Classfile = part[7] };
                        G.Position = ReadVector(part, 2);
                        _engine.AddEntity(G);
                        Vector2 velocity = ReadVector(part, 4);
                        long thrower = long.Parse(part[6]);
                        if (thrower != 0)
                            foreach (Character C in _engine.CharacterList)
                                if (C.NetID == thrower)
                                    _engine.Launch(G, C, velocity);
                    }
                    else if (part[0] == "HIT")
                    {
                        int id = int.Parse(part[1]);
                        foreach (GameObject G in _engine.GameObjectsList)
                            if (G.ID == id)
                            {
                                G.Position = ReadVector(part, 2);
                                G.Body.LinearVelocity = Vector2.Zero;
                            }
                    }
                    else if (part[0] == "REMOVE")
                    {
                        int id = int.Parse(part[1]);
                        foreach (GameObject G in _engine.GameObjectsList.ToArray())
                            if (G.ID == id)
                                _engine.RemoveEntity(G);
                    }
                }
                if (_engine.Player != null)
                {
                    Controls controls = _engine.Player.Controls;
                    Send(_server, "CONTROLS " + (controls.left ? 1 : 0) + " " + (controls.right ? 1 : 0) + " " + (controls.up ? 1 : 0) + " " + (controls.down ? 1 : 0)
                        + " " + (controls.throwkey ? 1 : 0) + string.Format(CultureInfo.InvariantCulture, " {0} {1} ", controls.CursorX, controls.CursorY) + (controls.interact ? 1 : 0));
                }
            }
        }

        /// <summary>
        /// A client's new press of interact takes, for its character, the nearest pickup in reach
        /// that it has room for, as the host's own player takes the pickup in its focus.
        /// </summary>
        private void Pickup(Character C)
        {
            GameObject nearest = null;
            float distance = Engine.InteractReach;
            foreach (GameObject G in _engine.GameObjectsList)
            {
                float apart = Vector2.Distance(G.Position, C.Position);
                if (G.Pickup != null && !G.Disabled && apart <= distance && Play.CFunc.CheckPickup(C, G))
                {
                    distance = apart;
                    nearest = G;
                }
            }
            if (nearest != null)
                Items.WeaponPickup(nearest, C);
        }

        /// <summary>
        /// The line that tells a client of the character; own marks the client's own.
        /// </summary>
        private static string Added(Character C, bool own)
        {
            return "ADD " + C.ID + " " + (own ? 1 : 0) + " " + C.Classname + " " + C.CharacterColorName + " " + C.Name;
        }

        /// <summary>
        /// A client's character takes the state the host sent. A death comes through the health,
        /// so that the client's own Die runs; a dead character that lives again has respawned.
        /// </summary>
        private void Follow(Character C, string[] part)
        {
            CharacterState state = Enum.Parse<CharacterState>(part[6]);
            if (C.State == CharacterState.DEAD && state != CharacterState.DEAD)
                _engine.Respawn(C);
            C.Position = ReadVector(part, 2);
            C.FacingLeft = part[4] == "1";
            C.Health = float.Parse(part[5], CultureInfo.InvariantCulture);
            C.Score = int.Parse(part[7]);
            C.Deaths = int.Parse(part[8]);
            // The item in hand is the one the host's character holds.
            string held = C.MainInventory.CurrentInvItem == null ? "-" : C.MainInventory.CurrentInvItem.Classfile;
            if (held != part[9])
            {
                if (C.MainInventory.CurrentItem != null)
                    InventoryFunc.RemoveItem(C, C.MainInventory.CurrentItem);
                InventoryItem item = part[9] == "-" ? null : InventoryFunc.AddItem(C, part[9]);
                if (item != null)
                    InventoryFunc.SwitchToItem(C, item.Item);
            }
            if (state != CharacterState.DEAD)
                C.State = state;
            C.LastNetResponse = _engine.Time;
        }

        /// <summary>
        /// The point a line gives in its parts at index and the one after.
        /// </summary>
        private static Vector2 ReadVector(string[] part, int index)
        {
            return new Vector2(float.Parse(part[index], CultureInfo.InvariantCulture), float.Parse(part[index + 1], CultureInfo.InvariantCulture));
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
