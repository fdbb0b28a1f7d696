/*
 * Popup window that lets the player choose a game server. It builds its list from PlayerPrefs
 * "serverList", falling back to the static defaultSeverList that LoginScene fills, and then to one
 * built-in entry. Choosing a server writes its address to GameData.gameData.gameServer, remembers
 * its name in SaveData, closes the window and calls back with true. Cancel calls back with false.
 * With exactly one server, the choice is made inside the constructor without asking the player.
 */
using System.Linq;
using UnityEngine;
using MyGUI;

using System.Collections.Generic;

namespace Scene.Login
{
	public class SelectServerUI : WindowUIEx
	{
        private class Server
        {
            public string name;
            public string adress;

            public Server(string name, string adress)
            {
                this.name = name;
                this.adress = adress;
            }
        }
        /// <summary>
        /// Built-in fallback, used only when no stored or default entry can be parsed.
        /// </summary>
        private List<Server> servers = new List<Server>
        {
            new Server("International", "http://wos1.example")
        };
        private VList list = new VList(32, 4);
        public delegate void Callback(bool sucess);
        private Callback callback;

        public static string defaultSeverList = string.Empty;

		public SelectServerUI(Callback callback)
			: base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 216) >> 1, 200, 216), "Select Server")
		{
            this.callback = callback;

            string serverListText = PlayerPrefs.GetString("serverList");

            if(string.IsNullOrEmpty(serverListText))
            {
                serverListText = defaultSeverList;
            }

            var x = serverListText.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (x.Length > 0)
            {
                List<Server> ss = new List<Server>();
                foreach (var i in x)
                {
                    var k = i.Split(',');
                    if (k.Length >= 2)
                    {
                        ss.Add(new Server(k[0].Trim(), k[1].Trim()));
                    }
                }
                // A fully unparsable text keeps the built-in list instead of leaving it empty.
                if (ss.Count > 0)
                {
                    servers = ss;
                }
            }

            // With one server, the window closes and the callback fires during construction,
            // before the caller can show the window.
            if (servers.Count == 1)
            {
                Data.GameData.gameData.gameServer = servers[0].adress;
                Close();
                if (callback != null)
                    callback(true);
            }
            else
            {
                // The server chosen last time moves to the front of the list. It is matched by
                // name, so a changed name simply leaves the order as it is.
                string lastSelect = SaveData.saveData.LastServer;
                if (!string.IsNullOrEmpty(lastSelect))
                {
                    var i = servers.FirstOrDefault(k => k.name == lastSelect);
                    if (i != null)
                    {
                        servers.Remove(i);
                        servers.Insert(0, i);
                    }
                }
            }
		}

		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);

            // The list stops 38 units above the window's bottom edge, leaving room for the Cancel
            // row drawn by OnGUI_Bottom.
            var rc = new Rect(0, 0, client.width, client.height - 38f);
            list.OnGUI<Server>(enabled, rc, servers, (enabled2, clip, r1, data) =>
                {
                    GUI.enabled = enabled2;
                    if (MyGUI.SoundButton.OnGUI(r1, data.name, GUIStyles.button))
                    {
                        // The address becomes the game server, and the name is saved so the
                        // constructor can put it first next time.
                        Data.GameData.gameData.gameServer = data.adress;

                        SaveData.saveData.LastServer = data.name;
                        
                        Close();
                        if (callback != null)
                            callback(true);
                    }
                    GUI.enabled = true;
                }, blankStyle);
            
            var x = OnGUI_Bottom(new string[]{"Cancel"}, new bool[]{enabled});

            if (x == "Cancel")
			{
                Close();
                if (callback != null)
                    callback(false);
            }
		}
	}
}
