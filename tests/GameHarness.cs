using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;
using StubServer;

// The game keeps its state in statics (Game.game, GameData.gameData), as the engine ran one game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the game as the player does (stubs/Player), against the server stand-in started here
    /// on a free loopback port, with the proxy setting pointing the game's hosts at it and
    /// SERVER_CERT naming its https certificate.
    /// </summary>
    public static class GameHarness
    {
        static Server server;
        static string state;
        static int users;

        public static Game Start()
        {
            if (server == null)
            {
                string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")))
                    Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(dir, "prefs.txt"));
                state = Path.Combine(dir, "state");
                server = Server.Start(0, Server.DefaultDataDir, state);
                HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
                Environment.SetEnvironmentVariable("SERVER_CERT", server.CertificateFile);
            }
            // The announced event 1 opens its share window once per device; tests begin with it shown.
            if (!SaveData.saveData.UserEvent.ContainsKey(1))
                SaveData.saveData.UserEvent[1] = new List<string> { "1", "7", "" };
            if (Game.game != null)
                foreach (MonoBehaviour b in Game.game.GetComponents<MonoBehaviour>())
                    b.StopAllCoroutines();
            Game game = Program.BuildScene();
            Program.Run(30);
            return game;
        }

        /// <summary>Stops the server stand-in and starts it again on its port; whileDown runs between.</summary>
        public static void RestartServer(Action whileDown = null)
        {
            int port = server.Port;
            server.Stop();
            if (whileDown != null)
                whileDown();
            server = Server.Start(port, Server.DefaultDataDir, state);
        }

        public static void Do(params string[] commands)
        {
            foreach (string c in commands)
                Assert.True(Program.Command(c));
        }

        /// <summary>Runs the action; returns what the server stand-in printed meanwhile.</summary>
        public static string Sent(Action action)
        {
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>Runs player commands; returns what the server stand-in printed meanwhile.</summary>
        public static string Sent(params string[] commands)
        {
            return Sent(() => Do(commands));
        }

        public static string Screen
        {
            get { return GUI.Dump(); }
        }

        /// <summary>Registers a new account from the login screen; returns its name.</summary>
        public static string Register()
        {
            string name = "user" + (++users) + "x" + Environment.ProcessId;
            Do("tap 200 570", "type 1 " + name, "type 2 secret1", "type 3 secret1", "click Register");
            return name;
        }

        /// <summary>A new account through to its city: register, race, names, Complete.</summary>
        public static string EnterCity()
        {
            string name = Register();
            Do("tap 180 456", "click Next >", "type 1 Cmd" + users, "type 2 Base" + users, "click Complete >", "frames 60");
            return name;
        }
    }
}
