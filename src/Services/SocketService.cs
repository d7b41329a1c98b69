/*
 * Runs the TCP server that client PCs connect to, and marks each client offline when its
 * connection fails. InitServerSocket attaches handlers to every inbound connection, starts
 * listening on the configured port and starts a 10-second timer that runs CheckConnection.
 * Received payloads are decoded from JSON on the thread pool and passed to SocketDataHelper. A
 * connection is matched to its entry in StaticData.ClientList by comparing its Ip with the PC's
 * IpAddress. The send methods serialize a SocketServerMessage to JSON and write it as UTF-8 bytes,
 * either to one IP or to every open connection.
 */
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models.SocketModel;
using Newtonsoft.Json;
using SocketSharp;
using SocketSharp.Exceptions;
using SocketSharp.Tcp;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Controls;

namespace SelraNor.Services
{
    public class SocketService
    {
        public static void InitServerSocket()
        {
            // These handlers are attached before Start is called, and each accepted channel gets
            // them.
            StaticData.Server.OnInboundConnection += channel =>
            {
                channel.OnReceive += OnChannelReceive;
                channel.OnConnectionException += ex =>
                {
                    LogHelper.Exception($"ConnectionException for {ex.Message}");
                    // A connection error ends the client's session through the same path the timer
                    // uses when a ping fails.
                    HandleClientDisconnect(channel);
                };
            };

            ushort port = Config.GetUshort("Connection", "Port");
            StaticData.Server.Start(port);
            LogHelper.WriteLine("Server started");

            // Also need a timer to check connection with clients 10s per time
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 10000;
            timer.AutoReset = true;

            timer.Elapsed += async (sender, e) =>
            {
                // The timer is stopped while the check runs because AutoReset would otherwise fire
                // again during a slow pass. Pings run one after another with up to 2 s each, so a
                // pass can outlast the 10 s interval. The finally block restarts the timer even
                // after a failure, so the next check starts 10 s after the last one ends.
                timer.Stop();

                try
                {
                    await CheckConnection();
                }
                catch
                {
                    // Ignore
                }
                finally
                {
                    timer.Start();
                }
            };

            timer.Start();
            LogHelper.WriteLine("Server check connection timer started");
        }

        private static void OnChannelConnectionException(ConnectionException ex)
        {
            LogHelper.Exception(ex.Message);
        }

        /// <summary>
        /// Channel received message
        /// </summary>
        private static void OnChannelReceive(ReceiveContext ctx)
        {
            // Only the decoding happens in the receive callback. Deserializing and handling run in
            // a separate task per message, so two messages from one client may be handled in
            // either order.
            string receiveMessage = Encoding.UTF8.GetString(ctx.Payload);

            Task.Run(() =>
            {
                SocketClientMessage clientMessage = JsonConvert.DeserializeObject<SocketClientMessage>(receiveMessage);
                SocketDataHelper.SocketDataHandler(clientMessage);
            });
        }

        public static void SendTo(string ip, SocketServerMessage model)
        {
            string serializedData = JsonConvert.SerializeObject(model);
            // Connections are found by Ip through a dynamic lookup. If several match, only the
            // first is used. If none match, the message is dropped without any error.
            var conList = StaticData.Server.Connections.Where(x => ((dynamic)x).Ip == ip).ToList();
            if (conList.Count > 0)
            {
                var con = conList[0];
                con.Send(Encoding.UTF8.GetBytes(serializedData));
            }
        }

        public static void SendToAll(SocketServerMessage model)
        {
            string message = JsonConvert.SerializeObject(model);
            // Sends to all connections run in parallel, with no order between clients, over a copy
            // of the list, as in CheckConnection, since clients may come and go meanwhile.
            Parallel.ForEach(StaticData.Server.Connections.ToList(), con =>
            {
                con.Send(Encoding.UTF8.GetBytes(message));
            });
        }

        public static async Task SendToAsync(string ip, SocketServerMessage model)
        {
            string message = JsonConvert.SerializeObject(model);
            var conList = StaticData.Server.Connections.Where(x => ((dynamic)x).Ip == ip).ToList();

            if (conList.Count > 0)
            {
                var con = conList[0];
                await con.SendAsync(Encoding.UTF8.GetBytes(message));
            }
        }

        public static async Task SendToAllAsync(SocketServerMessage model)
        {
            string message = JsonConvert.SerializeObject(model);
            // A copy, as in CheckConnection: a client may leave between two sends.
            foreach (var con in StaticData.Server.Connections.ToList())
            {
                // Sends are awaited one at a time, so clients receive the message in list order
                // and a slow client delays the rest.
                await con.SendAsync(Encoding.UTF8.GetBytes(message));
            }
        }

        private static async Task CheckConnection()
        {
            var connections = StaticData.Server.Connections.ToList();

            foreach (var _conn in connections)
            {
                try
                {
                    // Only TCPConnection exposes the Ip used for matching, so other connection
                    // types are left alone.
                    if (!(_conn is TCPConnection conn))
                        continue;

                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc?.IpAddress == conn.Ip);
                    // A connection with no matching client, or whose client is already OFFLINE, is
                    // closed without a ping.
                    if (client == null || client.Status == ClientStatus.OFFLINE)
                    {
                        conn.Close();
                        continue;
                    }

                    using (Ping ping = new Ping())
                    {
                        // A ping that gets no reply within 2000 ms, or any non-Success status,
                        // ends the client's session.
                        var reply = await ping.SendPingAsync(conn.Ip, 2000);
                        if (reply.Status != IPStatus.Success)
                        {
                            LogHelper.Warning($"Ping failed for {conn.Ip}, disconnecting...");
                            HandleClientDisconnect(conn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Warning($"Error checking connection: {ex.Message}");
                    // Here the connection is closed directly, without HandleClientDisconnect, so
                    // the client's status is not changed.
                    _conn.Close();
                }
            }
        }

        private static async void HandleClientDisconnect(IChannel channel)
        {
            if (!(channel is TCPConnection conn))
                return;

            // Locking on the connection stops the exception event and the timer from resetting the
            // same client at the same time. The OFFLINE check then leaves a second call with only
            // Close to do.
            lock (conn)
            {
                try
                {
                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc?.IpAddress == conn.Ip);
                    if (client != null && client.Status != ClientStatus.OFFLINE)
                    {
                        client.StartTime = null;
                        client.User = null;
                        client.Status = ClientStatus.OFFLINE;

                        if (client.ChatForm != null && client.ChatForm.isOpen)
                        {
                            // The chat window belongs to the UI thread, so it is closed through
                            // the dispatcher, which waits until the close has run.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => client.ChatForm.Close());
                        }

                        client.ChatForm = null;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Warning(ex.Message);
                }
                finally
                {
                    // The connection is closed even when no client matched or the reset threw.
                    conn.Close();
                }
            }
        }
    }
}
