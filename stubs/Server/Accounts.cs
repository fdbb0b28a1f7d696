// Stands in for the account service of src/Data/Cylero.cs (c.gameaccounts.example,
// c1.gameaccounts.example): GET /do.php?m=user&a=register|login&s=seed&p={json}&v=signature,
// answered with JSON {"code","uid","message"}; code < 0 is a refusal with its message. Accounts
// (name, password, uid) are kept in <state>/accounts.xml; the signature v is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

namespace StubServer
{
	public class Accounts
	{
		private const int FirstUid = 10001;

		private readonly string file;
		private readonly object sync = new object();

		public Accounts(string stateDir)
		{
			file = Path.Combine(stateDir, "accounts.xml");
		}

		public Response Handle(string action, Dictionary<string, string> query)
		{
			string p;
			query.TryGetValue("p", out p);
			string name = string.Empty;
			string password = string.Empty;
			if (!string.IsNullOrEmpty(p))
			{
				using (JsonDocument json = JsonDocument.Parse(p))
				{
					JsonElement value;
					if (json.RootElement.TryGetProperty("uname", out value))
					{
						name = value.GetString();
					}
					if (json.RootElement.TryGetProperty("upwd", out value))
					{
						password = value.GetString();
					}
				}
			}
			Console.WriteLine("  account " + action + " " + name);
			lock (sync)
			{
				XElement all = Load();
				XElement account = all.Elements("Account").FirstOrDefault(i => (string)i.Element("Name") == name);
				if (action == "register")
				{
					if (name.Length == 0 || password.Length == 0)
					{
						return Reply(-1, string.Empty, "Enter a name and a password.");
					}
					if (account != null)
					{
						return Reply(-2, string.Empty, "This name is already registered.");
					}
					int uid = all.Elements("Account").Select(i => (int)i.Element("Uid")).DefaultIfEmpty(FirstUid - 1).Max() + 1;
					all.Add(new XElement("Account", new XElement("Name", name), new XElement("Password", password), new XElement("Uid", uid)));
					all.Save(file);
					return Reply(1, uid.ToString(), string.Empty);
				}
				if (action == "login")
				{
					if (account == null || (string)account.Element("Password") != password)
					{
						return Reply(-3, string.Empty, "Wrong name or password.");
					}
					return Reply(1, (string)account.Element("Uid"), string.Empty);
				}
			}
			return Reply(-4, string.Empty, "Unknown request.");
		}

		// The account's name for a uid, or null.
		public string NameOf(string uid)
		{
			lock (sync)
			{
				XElement account = Load().Elements("Account").FirstOrDefault(i => (string)i.Element("Uid") == uid);
				return account == null ? null : (string)account.Element("Name");
			}
		}

		private XElement Load()
		{
			return File.Exists(file) ? XElement.Load(file) : new XElement("Accounts");
		}

		private static Response Reply(int code, string uid, string message)
		{
			return Response.Json(JsonSerializer.Serialize(new Dictionary<string, object> { { "code", code }, { "uid", uid }, { "message", message } }));
		}
	}
}
