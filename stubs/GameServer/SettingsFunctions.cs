// Stand-in for the game's server: the settings and account functions (alerts kept in the record, an e-mail linked to the account, recovery by e-mail, an account taken over or copied).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private static readonly Regex EmailAddress = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		#region Settings

		/// <summary>
		/// The alert types of the features (Notification_Types), each with the device and web flags the
		/// player last saved (update_settings), else the type's own default: the game's pNotificationData.
		/// </summary>
		private JArray NotificationData(UserRecord record)
		{
			return NotificationData(Data.FeaturesJson["Notification_Types"] as JArray, record.NotificationData);
		}

		private static JArray NotificationData(JArray types, JArray saved)
		{
			JArray result = new JArray();
			for (int i = 0; types != null && i < types.Count; i++)
			{
				JObject type = (JObject)types[i];
				JArray enabled = saved != null && i < saved.Count && saved[i] is JObject entry ? entry["Enabled"] as JArray : null;
				result.Add(new JObject(
					new JProperty("Name", type["Name"]),
					new JProperty("Tag", type["Tag"]),
					new JProperty("Active", type["Active"]),
					new JProperty("Device", enabled != null ? (int)enabled[0] == 1 : (bool?)type["Device"] ?? false),
					new JProperty("Web", enabled != null && enabled.Count > 1 ? (int)enabled[1] == 1 : (bool?)type["Email"] ?? false),
					new JProperty("SubTypes", NotificationData(type["SubTypes"] as JArray, saved != null && i < saved.Count && saved[i] is JObject sub ? sub["SubTypes"] as JArray : null))));
			}
			return result;
		}

		/// <summary>
		/// Keeps the alert settings: the two flags of NotificationsEnabled (device, web; 0 or 1) on the
		/// hero, and the flags of each alert type in the record.
		/// </summary>
		private JToken UpdateSettings(FunctionCall call)
		{
			Authenticate(call);
			JArray enabled = call.Request["NotificationsEnabled"] as JArray;
			if (enabled == null || enabled.Count != 2 || enabled.Any(flag => flag.Type != JTokenType.Integer || ((int)flag != 0 && (int)flag != 1)))
				throw FunctionError.Recoverable("NotificationsEnabled must hold two flags, 0 or 1.");
			call.Record.NotificationData = call.Request["NotificationDataToSave"] as JArray ?? call.Record.NotificationData;
			call.Changes.Set("NotificationsEnabled", enabled);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("NotificationsEnabled", enabled.DeepClone()));
		}

		#endregion

		#region The account

		/// <summary>
		/// Links an e-mail address to the account: given twice alike, well formed, and linked to no other
		/// account (else AlreadyExists).
		/// </summary>
		private JToken LinkEmail(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string email = (call.GetString("Email") ?? string.Empty).Trim();
			if (!EmailAddress.IsMatch(email) || !string.Equals(email, (call.GetString("EmailAgain") ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
				throw FunctionError.Recoverable("[INVALID_EMAIL_ERROR]");
			UserRecord other = Users.FindByEmail(email);
			if (other != null && other.Username != call.Record.Username)
				return new JObject(new JProperty("AlreadyExists", true));
			call.Changes.Set("Email", email);
			call.Changes.Set("EmailLinked", true);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("AlreadyExists", false));
		}

		/// <summary>
		/// Recovery of the account linked to an e-mail address. The server sends no mail: it logs the
		/// account's sign-in name for the address. An address no account is linked to is refused.
		/// </summary>
		private JToken RecoverAccount(FunctionCall call)
		{
			string email = (call.GetString("Email") ?? string.Empty).Trim();
			UserRecord record = EmailAddress.IsMatch(email) ? Users.FindByEmail(email) : null;
			if (record == null)
				throw FunctionError.Recoverable("No account is linked to " + email + ".");
			call.Log("  recovery of " + record.Username + " asked for " + email);
			return new JObject(new JProperty("AlreadyExists", true));
		}

		/// <summary>
		/// The account linked to an e-mail address, for the player who knows its password: its hero,
		/// and how much of the collection each of the two accounts holds.
		/// </summary>
		private JToken GetOtherAccount(FunctionCall call)
		{
			Authenticate(call);
			string email = (call.GetString("Email") ?? string.Empty).Trim();
			UserRecord other = EmailAddress.IsMatch(email) ? Users.FindByEmail(email) : null;
			if (other == null || other.Username == call.Record.Username || other.Password != (call.GetString("OtherPassword") ?? string.Empty))
				throw FunctionError.Recoverable("[INVALID_EML_PWD_ERROR]");
			int all = Data.World.Troops.Length;
			return new JObject(
				new JProperty("OtherHeroData", WholeHero(other.Hero)),
				new JProperty("OtherUsername", other.Username),
				new JProperty("CurrentOwnedPercentage", OwnedPercentage(call.Record.Hero, all)),
				new JProperty("OtherOwnedPercentage", OwnedPercentage(other.Hero, all)));
		}

		/// <summary>
		/// The device takes over the account that get_other_account found (its username and password): with
		/// HeroChosen 1 the device's own hero is kept in that account, with 0 the account's own; the device
		/// is signed in to it.
		/// </summary>
		private JToken OverrideUser(FunctionCall call)
		{
			Authenticate(call);
			UserRecord other = Users.Find(call.GetString("UsernameOriginal"));
			if (other == null || other.Username == call.Record.Username || other.Password != (call.GetString("PasswordOriginal") ?? string.Empty))
				throw FunctionError.Recoverable("[INVALID_EML_PWD_ERROR]");
			if ((int?)call.Request["HeroChosen"] == 1)
			{
				JObject hero = (JObject)call.Record.Hero.DeepClone();
				hero["Id"] = other.Username;
				hero["Email"] = other.Hero["Email"];
				hero["EmailLinked"] = other.Hero["EmailLinked"];
				other.Hero = hero;
			}
			call.Record = other;
			SignIn(call);
			call.Log("  " + other.Username + " taken over, hero " + ((int?)call.Request["HeroChosen"] == 1 ? "of the device" : "kept"));
			return new JObject(
				new JProperty("NewHeroData", WholeHero(other.Hero)),
				new JProperty("objectId", other.Username),
				new JProperty("sSessionToken", other.SessionToken));
		}

		/// <summary>
		/// The master password that copy_account asks for, a setting of the run (the server's
		/// --master-password); with none, the login answers that accounts can't be copied.
		/// </summary>
		public string MasterPassword { get; set; }

		/// <summary>The one server environment whose records this server holds, as the copy menu names it.</summary>
		public string EnvironmentName { get; set; } = "Production";

		/// <summary>
		/// Copies another account (its name code and password, in this server's environment) into this one,
		/// with the run's master password: this account's hero becomes a copy of that hero, keeping its own id,
		/// name, name code, e-mail and guild.
		/// </summary>
		private JToken CopyAccount(FunctionCall call)
		{
			Authenticate(call);
			if (string.IsNullOrEmpty(MasterPassword) || call.GetString("MasterPassword") != MasterPassword)
				throw FunctionError.Recoverable("[INVALID_PASSWORD_ERROR]");
			if (call.GetString("Environment") != EnvironmentName)
				throw FunctionError.Recoverable("This server holds the accounts of " + EnvironmentName + " only.");
			string nameCode = (call.GetString("NameCode") ?? string.Empty).Trim();
			UserRecord other = Users.Heroes(r => r.Username != call.Record.Username && string.Equals((string)r.Hero["NameCode"], nameCode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
			if (other == null || other.Password != (call.GetString("OtherPassword") ?? string.Empty))
				throw FunctionError.Recoverable("[ERROR_COULD_NOT_FIND_PLAYER]");
			JObject hero = (JObject)other.Hero.DeepClone();
			foreach (string own in new[] { "Id", "Name", "NameCode", "Email", "EmailLinked", "GuildId", "GuildRank" })
			{
				if (call.Record.Hero[own] == null)
					hero.Remove(own);
				else
					hero[own] = call.Record.Hero[own].DeepClone();
			}
			call.Record.Hero = hero;
			call.Log("  " + other.Username + " copied into " + call.Record.Username);
			return new JObject(new JProperty("NewHeroData", WholeHero(hero)));
		}

		private static int OwnedPercentage(JObject hero, int all)
		{
			JObject troops = hero["Troops"] as JObject;
			return all == 0 || troops == null ? 0 : Math.Min(100, troops.Count * 100 / all);
		}

		#endregion
	}
}
