// Stands in for the game server of src/Data/GameData.cs (the server list's url, e.g.
// http://wos1.example/iPhone): POST iphonelogin.ashx, CreateRole.ashx, Env.ashx?class=,
// ExecCmd.ashx (XML, formats as the files of stubs/Server/data), and GET event/event.ashx, event/event.png,
// ad/Ad.ashx (no ad; a sale with the setting SERVER_SALE=1). A plain stand-in: the replies are
// the data files of the data folder with the role's values put in; the only per-account state is the role (name, city, race) in
// <state>/roles.xml. Every request is printed with its Cmd and Data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace StubServer
{
	public class GameServer
	{
		// Session keys hold a token of this run: a restarted server has forgotten its sessions, so
		// the client's next command is refused (E00002) and the client logs in again.
		private readonly string keyPrefix = "UKEY" + DateTime.Now.Ticks.ToString("x") + "-";

		private readonly string dataDir;
		private readonly string rolesFile;
		private readonly Accounts accounts;
		private readonly object sync = new object();
		// "uid/Cmd/element" of the once-only parts of replies given since the account's last login.
		private readonly HashSet<string> given = new HashSet<string>();

		public GameServer(string dataDir, string stateDir, Accounts accounts)
		{
			this.dataDir = dataDir;
			this.rolesFile = Path.Combine(stateDir, "roles.xml");
			this.accounts = accounts;
		}

		// The reply for a game server page, or null when the path is none of them.
		public Response Handle(string path, Request request)
		{
			// With the setting SERVER_SALE=1, the sale of data/event.json (ending {InHour}) and its
			// picture, data/event.png.
			if (path.EndsWith("/event/event.ashx") && Environment.GetEnvironmentVariable("SERVER_SALE") == "1")
			{
				return Response.Json(File.ReadAllText(Path.Combine(dataDir, "event.json"), Server.Utf8).Replace("{InHour}", Values(null, null, null)["InHour"]));
			}
			if (path.EndsWith("/event/event.png"))
			{
				return new Response(200, "image/png", File.ReadAllBytes(Path.Combine(dataDir, "event.png")));
			}
			if (path.EndsWith("/event/event.ashx") || path.EndsWith("/ad/ad.ashx"))
			{
				return Response.Json("{\"code\":0}");
			}
			if (path.EndsWith("/env.ashx"))
			{
				string race;
				request.Query.TryGetValue("class", out race);
				Console.WriteLine("  Env class=" + race);
				return Response.Xml(new XElement("Result", Load("Env.xml", Values(null, race, null))).ToString(SaveOptions.DisableFormatting));
			}
			XElement reply = null;
			if (path.EndsWith("/iphonelogin.ashx"))
			{
				reply = Login(Field(request.Form, "sid"));
			}
			else if (path.EndsWith("/createrole.ashx"))
			{
				reply = CreateRole(request.Form);
			}
			else if (path.EndsWith("/execcmd.ashx"))
			{
				Dictionary<string, string> form = request.Form;
				reply = ExecCmd(Field(form, "UserKey"), Field(form, "Cmd"), Field(form, "Data"));
			}
			return reply == null ? null : Response.Xml(reply.ToString(SaveOptions.DisableFormatting));
		}

		private XElement Login(string uid)
		{
			string name = accounts.NameOf(uid);
			Console.WriteLine("  login sid=" + uid + " (" + (name ?? "no account") + ")");
			if (name == null)
			{
				return new XElement("Result", new XElement("code", 2), new XElement("Message", "No such account."));
			}
			XElement reply = new XElement("Result", new XElement("code", 1), new XElement("UserKey", keyPrefix + uid), new XElement("UserName", name), new XElement("Message"));
			XElement role = Role(uid);
			if (role != null)
			{
				lock (sync)
				{
					given.RemoveWhere(i => i.StartsWith(uid + "/"));
				}
				Dictionary<string, string> values = Values(uid, null, null);
				reply.Element("code").Value = "0";
				reply.Add(new XElement("Data", User(values), Load("Env.xml", values)));
			}
			return reply;
		}

		private XElement CreateRole(Dictionary<string, string> form)
		{
			string uid = Uid(Field(form, "LoginKey"));
			Console.WriteLine("  CreateRole " + Field(form, "UserName") + ": RoleName=" + Field(form, "RoleName") + " CityName=" + Field(form, "CityName") + " RoleClass=" + Field(form, "RoleClass"));
			if (uid == null || accounts.NameOf(uid) == null)
			{
				return new XElement("Result", new XElement("code", 2), new XElement("Message", "No such account."));
			}
			lock (sync)
			{
				XElement roles = File.Exists(rolesFile) ? XElement.Load(rolesFile) : new XElement("Roles");
				if (roles.Elements("Role").Any(i => (string)i.Element("Uid") == uid))
				{
					return new XElement("Result", new XElement("code", 3), new XElement("Message", "This account has a role already."));
				}
				roles.Add(new XElement("Role", new XElement("Uid", uid), new XElement("RoleName", Field(form, "RoleName")),
					new XElement("CityName", Field(form, "CityName")), new XElement("Race", Field(form, "RoleClass"))));
				roles.Save(rolesFile);
			}
			return new XElement("Result", new XElement("code", 0), new XElement("Message"));
		}

		private XElement ExecCmd(string userKey, string cmd, string data)
		{
			string[] args = data.Split('\x14');
			Console.WriteLine("  ExecCmd " + cmd + " Data=" + string.Join(" | ", args));
			string uid = Uid(userKey);
			if (uid == null || Role(uid) == null)
			{
				return new XElement("Result", new XElement("code", "E00002"), new XElement("Message", "Please log in again."));
			}
			Dictionary<string, string> values = Values(uid, null, args);
			XElement reply;
			// A command whose reply depends on its first argument (My_FuncUse's FuncID) answers from
			// data/<Cmd>.<Arg1>.xml when there is one.
			string file = cmd + ".xml";
			if (Path.GetFileName(args[0]) == args[0] && File.Exists(Path.Combine(dataDir, cmd + "." + args[0] + ".xml")))
			{
				file = cmd + "." + args[0] + ".xml";
			}
			if (File.Exists(Path.Combine(dataDir, file)))
			{
				reply = Load(file, values);
				// An element marked once="1" (the heartbeat's chat line, War_Get's war) is sent once
				// after each login of the account, then left out.
				foreach (XElement once in reply.Descendants().Where(i => i.Attribute("once") != null).ToList())
				{
					once.Attribute("once").Remove();
					lock (sync)
					{
						if (!given.Add(uid + "/" + cmd + "/" + once.Name))
						{
							once.Remove();
						}
					}
				}
			}
			else
			{
				reply = new XElement("Data", User(values));
			}
			return new XElement("Result", new XElement("code", 0), new XElement("Message"), new XElement("Time", values["Now"]), reply);
		}

		// The values the data files name as {Key}: the role's, the time, the command's arguments.
		private Dictionary<string, string> Values(string uid, string race, string[] args)
		{
			DateTime now = DateTime.Now;
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["Now"] = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			values["UtcNow"] = now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			// An hour on: the end of a timed action, the hero shop's next refresh.
			values["InHour"] = now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			values["Race"] = race ?? "1";
			XElement role = uid == null ? null : Role(uid);
			if (role != null)
			{
				values["UserName"] = accounts.NameOf(uid);
				values["RoleID"] = uid;
				values["RoleName"] = (string)role.Element("RoleName");
				values["CityName"] = (string)role.Element("CityName");
				values["Race"] = (string)role.Element("Race");
			}
			for (int i = 0; args != null && i < args.Length; i++)
			{
				values["Arg" + (i + 1)] = args[i];
				// {ArgN.K}: the Kth part of an argument made of parts joined by '|' (a formation's
				// cells and name).
				string[] parts = args[i].Split('|');
				for (int k = 0; k < parts.Length; k++)
				{
					values["Arg" + (i + 1) + "." + (k + 1)] = parts[k];
				}
			}
			return values;
		}

		// A data file with its {Key}s replaced; an element marked if="A=B" is kept only when A and B
		// are equal, if="A!=B" only when they differ; an element marked base64="1" gets its child
		// element as Base64 of UTF-8 XML (the Env tables, the planet's Map).
		private XElement Load(string file, Dictionary<string, string> values)
		{
			string text = File.ReadAllText(Path.Combine(dataDir, file), Server.Utf8);
			foreach (KeyValuePair<string, string> value in values)
			{
				text = text.Replace("{" + value.Key + "}", SecurityElement.Escape(value.Value ?? string.Empty));
			}
			XElement xml = XElement.Parse(text);
			xml.DescendantNodes().OfType<XComment>().Remove();
			foreach (XElement chosen in xml.Descendants().Where(i => i.Attribute("if") != null).ToList())
			{
				string[] sides = chosen.Attribute("if").Value.Split('=');
				chosen.Attribute("if").Remove();
				if ((sides[0].TrimEnd('!') == sides[1]) == sides[0].EndsWith("!"))
				{
					chosen.Remove();
				}
			}
			foreach (XElement packed in xml.DescendantsAndSelf().Where(i => i.Attribute("base64") != null).ToList())
			{
				XElement inner = packed.Elements().First();
				packed.RemoveAll();
				packed.Value = Convert.ToBase64String(Server.Utf8.GetBytes(inner.ToString(SaveOptions.DisableFormatting)));
			}
			return xml;
		}

		// The User of data/User.xml; for a role whose name has a data/User.<RoleName>.xml (the
		// tutorial's new player), that file's elements take the place of User.xml's.
		private XElement User(Dictionary<string, string> values)
		{
			XElement user = Load("User.xml", values);
			string own = "User." + values["RoleName"] + ".xml";
			if (File.Exists(Path.Combine(dataDir, own)))
			{
				foreach (XElement element in Load(own, values).Elements())
				{
					user.SetElementValue(element.Name, null);
					user.Add(element);
				}
			}
			return user;
		}

		private XElement Role(string uid)
		{
			lock (sync)
			{
				return File.Exists(rolesFile) ? XElement.Load(rolesFile).Elements("Role").FirstOrDefault(i => (string)i.Element("Uid") == uid) : null;
			}
		}

		private string Uid(string userKey)
		{
			return userKey != null && userKey.StartsWith(keyPrefix) ? userKey.Substring(keyPrefix.Length) : null;
		}

		private static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : string.Empty;
		}
	}
}
