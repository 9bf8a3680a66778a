// Stands in for the game's web servers (the dungeon share backend, the daily dungeon and highscore servers, the time servers, the share-image pages and the internet check), written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

public static class GameServer
{
	// Key and IV of the game's crypt (dailyDungeonController.sKy / sIV).
	const string Key = "KEY_PLACEHOLDER_0000000000000000";
	const string IV = "IV_PLACEHOLDER_00000000000000000";

	// Dungeons per getDungeons.php page; the game pages on by the count it received, so any size works.
	const int PageSize = 10;

	// An 8x8 grey PNG: the game shares without an image when the texture is 8x8.
	static readonly byte[] EmptyImage = Convert.FromBase64String(
		"iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAAAAADhZOFXAAAADElEQVR42mNgoA4AAABIAAEQRe/SAAAAAElFTkSuQmCC");

	// specialCardTypes.cardTypes
	static readonly string[] SpecialCards = {
		"sap", "vanish", "leech", "sacrifice", "potionMorph", "killingBlow",
		"exchange", "steal", "swipe", "bash", "reflect", "betrayal", "revive",
		"frenzy", "deadlyShot", "trade", "swap", "morph", "buff", "midas",
		"abilityMorph", "trap", "shield", "bleed", "suicide", "bloodpact",
		"headhunt", "battlecry", "resurrect", "duplicate", "poisen", "doom",
		"bribe", "stab", "heist", "tame", "feast", "chaos", "faith", "champion" };

	class Dungeon
	{
		public string ID, Name, Creator, Cards, Player, TotalCards;
		public int Rating, Plays, Order;
	}

	class Score
	{
		public string Id, Username, Result;
		public int Points;
		public bool Won { get { return Result == "win"; } }
	}

	static readonly List<Dungeon> dungeons = new List<Dungeon>();
	static readonly Dictionary<string, List<Score>> scores = new Dictionary<string, List<Score>>(); // by date key "Y-M-D"

	public static void Main(string[] args)
	{
		int port = int.Parse(args[0]);
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("listening on " + port);
		Console.Out.Flush();
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			try {
				Handle(ctx);
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				ctx.Response.Abort();
			}
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		string raw = ctx.Request.RawUrl;
		int q = raw.IndexOf('?');
		string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
		var query = new Dictionary<string, string>();
		if (q >= 0) {
			foreach (string pair in raw.Substring(q + 1).Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) query[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
		}
		Func<string, string> arg = name => {
			string v;
			return query.TryGetValue(name, out v) ? Uri.UnescapeDataString(v.Replace('+', ' ')) : "";
		};

		switch (path) {
		case "/CardCrawl/dungeons/uploadDungeon.php": {
				string v;
				query.TryGetValue("info", out v);
				// The game does not escape the base64, so '+' may come as '+' or as a space.
				Send(ctx, Upload(Uri.UnescapeDataString(v ?? "").Replace(' ', '+')));
				break;
			}
		case "/CardCrawl/dungeons/getAmountOfDungeons.php":
			Send(ctx, dungeons.Count.ToString());
			break;
		case "/CardCrawl/dungeons/getDungeons.php": {
				int start;
				IEnumerable<Dungeon> list;
				switch (arg("selection")) {
				case "new": list = dungeons.OrderByDescending(d => d.Order); break;
				case "best": list = dungeons.OrderByDescending(d => d.Rating).ThenByDescending(d => d.Order); break;
				case "popular": list = dungeons.OrderByDescending(d => d.Plays).ThenByDescending(d => d.Order); break;
				default: list = null; break;
				}
				if (list == null || !int.TryParse(arg("start"), out start) || start < 0) Send(ctx, "error");
				else Send(ctx, DungeonsJson(list.Skip(start).Take(PageSize).ToList()));
				break;
			}
		case "/CardCrawl/dungeons/search.php": {
				string id = arg("dungeonID").Trim();
				// No such ID is an empty list (the game says "search.error"); "error" would read as a failed connection ("search.fail").
				Send(ctx, DungeonsJson(dungeons.Where(d => d.ID == id).ToList()));
				break;
			}
		case "/time":
			Send(ctx, DateTime.UtcNow.ToString("ddMMyyyyHHmmss", CultureInfo.InvariantCulture));
			break;
		case "/CardCrawl/Daily/getNewDailyDeck.php": {
				string date = DateKey(arg("year"), arg("month"), arg("day"));
				Send(ctx, date == null ? "error" : Encrypt(string.Join(",", DailyDeck(date))));
				break;
			}
		case "/Matchagon/Daily/getID.php":
			Send(ctx, Guid.NewGuid().ToString("N"));
			break;
		case "/CardCrawl/Daily/insertDailyDeckHighscore.php":
			Send(ctx, InsertScore(arg("id"), arg("username"), arg("score"), arg("date"), arg("result")));
			break;
		case "/CardCrawl/Daily/getDailyDeckHighscore.php": {
				string date = DateKey(arg("year"), arg("month"), arg("day"));
				if (date == null) { Send(ctx, "error"); break; }
				var rows = Ranked(date).Select(s => Obj("result", s.Result, "score", s.Points.ToString(), "username", s.Username));
				Send(ctx, Obj("highscores", rows));
				break;
			}
		case "/CardCrawl/Daily/getDailyDeckUserScore.php": {
				string date = DateKey(arg("year"), arg("month"), arg("day"));
				if (date == null) { Send(ctx, "error"); break; }
				var ranked = Ranked(date);
				int i = ranked.FindIndex(s => s.Id == arg("id"));
				var rows = new List<string>();
				if (i >= 0) rows.Add(Obj("result", ranked[i].Result, "rank", (i + 1).ToString(), "score", ranked[i].Points.ToString(), "username", ranked[i].Username));
				Send(ctx, Obj("playerScore", rows));
				break;
			}
		case "/CardCrawl/Daily/CheckIfPlayerWonAtDate.php": {
				string date = DateKey(arg("year"), arg("month"), arg("day"));
				bool won = date != null && Ranked(date).Any(s => s.Id == arg("ID") && s.Won);
				Send(ctx, won ? "True" : "False");
				break;
			}
		case "/CardCrawl/Daily/GetStatsForDateAndPlayer.php": {
				string date = DateKey(arg("year"), arg("month"), arg("day"));
				Send(ctx, date == null ? "error" : StatsJson(date, arg("ID")));
				break;
			}
		case "/CardCrawlTwitterImageDeck/index.php":
		case "/CardCrawlTwitterImageDaily/index.php":
			Send(ctx, EmptyImage, "image/png");
			break;
		default:
			Send(ctx, "ok");
			break;
		}
	}

	// info = name#creator#cards#health#totalcards, encrypted by the game's crypt.EncryptRJ256.
	static string Upload(string info)
	{
		string[] parts;
		try {
			parts = Decrypt(info).Split('#');
		} catch (Exception) {
			return "error";
		}
		int health, total;
		if (parts.Length != 5 || parts[0].Length == 0 || !int.TryParse(parts[3], out health) || !int.TryParse(parts[4], out total))
			return "error";
		var d = new Dungeon {
			ID = (dungeons.Count + 1).ToString(), Name = parts[0], Creator = parts[1], Cards = parts[2],
			Player = health.ToString(), TotalCards = total.ToString(), Order = dungeons.Count
		};
		dungeons.Add(d);
		return d.ID;
	}

	static string DungeonsJson(List<Dungeon> list)
	{
		if (list.Count == 0) return Obj("dungeons", new string[0]);
		var rows = list.Select(d => Obj("ID", d.ID, "name", d.Name, "creator", d.Creator, "cards", d.Cards, "player", d.Player,
			"totalcards", d.TotalCards, "rating", d.Rating.ToString(), "plays", d.Plays.ToString()));
		return Obj("dungeons", new[] { Obj("dungeon", rows) });
	}

	// Year, month and day as the game writes them (DateTime.Year/Month/Day, no leading zeros).
	static string DateKey(string year, string month, string day)
	{
		int y, m, d;
		if (!int.TryParse(year, out y) || !int.TryParse(month, out m) || !int.TryParse(day, out d)) return null;
		return y + "-" + m + "-" + d;
	}

	static string InsertScore(string id, string username, string score, string date, string result)
	{
		int points;
		string[] ymd = date.Split('-');
		string key = ymd.Length == 3 ? DateKey(ymd[0], ymd[1], ymd[2]) : null;
		if (id.Length == 0 || key == null || !int.TryParse(score, out points) || (result != "win" && result != "loose"))
			return "error";
		List<Score> list;
		if (!scores.TryGetValue(key, out list)) scores[key] = list = new List<Score>();
		var entry = new Score { Id = id, Username = username, Result = result, Points = points };
		int i = list.FindIndex(s => s.Id == id);
		if (i < 0) list.Add(entry);
		else if (entry.Won && !list[i].Won || entry.Won == list[i].Won && points > list[i].Points) list[i] = entry;
		return "ok";
	}

	// Wins first, then losses, each by score descending; a row's rank is its place here.
	static List<Score> Ranked(string date)
	{
		List<Score> list;
		if (!scores.TryGetValue(date, out list)) return new List<Score>();
		return list.OrderByDescending(s => s.Won).ThenByDescending(s => s.Points).ToList();
	}

	// The top three winners, then the winners around the player; a row already among the top three, or missing, has rank "empty".
	static string StatsJson(string date, string id)
	{
		var ranked = Ranked(date);
		var winners = ranked.Where(s => s.Won).ToList();
		int p = winners.FindIndex(s => s.Id == id);
		Func<int, string[]> top = i => i < winners.Count ? new[] { Obj("score", winners[i].Points.ToString(), "name", winners[i].Username) } : new string[0];
		Func<int, string[]> around = i => new[] {
			p >= 0 && i >= 3 && i < winners.Count
				? Obj("rank", (i + 1).ToString(), "score", winners[i].Points.ToString(), "name", winners[i].Username)
				: Obj("rank", "empty", "score", "", "name", "")
		};
		string daily = Obj("players", ranked.Count.ToString(), "won", winners.Count.ToString(), "lost", (ranked.Count - winners.Count).ToString(),
			"first", top(0), "second", top(1), "third", top(2),
			"abovePlayer", around(p - 1), "player", around(p), "belowPlayer", around(p + 1));
		return Obj("daily", new[] { daily });
	}

	// The game's normal deck (gameController.ShuffleDeck) with 5 special cards, dealt from a Random seeded by the date.
	static List<string> DailyDeck(string date)
	{
		string[] ymd = date.Split('-');
		var rnd = new Random(int.Parse(ymd[0]) * 10000 + int.Parse(ymd[1]) * 100 + int.Parse(ymd[2]));

		var pool = SpecialCards.ToList();
		var specials = new List<string>();
		for (int i = 0; i < 5; i++) {
			int index = rnd.Next(pool.Count);
			specials.Add(pool[index]);
			pool.RemoveAt(index);
		}

		var deck = new List<string>();
		foreach (string type in new[] { "C", "S" })
			for (int v = 2; v <= 7; v++) deck.Add(type + "/" + v);
		foreach (string type in new[] { "D", "H" })
			for (int v = 2; v <= 10; v++) deck.Add(type + "/" + v);

		var monsters = new List<string>();
		for (int v = 2; v <= 10; v++) monsters.Add("M/" + v);
		monsters.AddRange(new[] { "M/10", "M/10" });
		for (int v = 2; v <= 9; v++) monsters.Add("M/" + v);

		var laterMonsters = new List<string>();
		for (int i = 0; i < 5; i++) {
			int index = rnd.Next(monsters.Count);
			laterMonsters.Add(monsters[index]);
			monsters.RemoveAt(index);
		}

		Shuffle(monsters, rnd);
		Shuffle(laterMonsters, rnd);
		Shuffle(specials, rnd);
		Shuffle(deck, rnd);
		deck = Mix(deck, monsters);
		foreach (string card in laterMonsters) deck.Insert(rnd.Next(0, deck.Count - 5), card);
		return Mix(deck, specials);
	}

	static void Shuffle(List<string> list, Random rnd)
	{
		for (int i = 0; i < list.Count; i++) {
			int j = i + rnd.Next(list.Count - i);
			string temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	// ExtensionMethods.Mix: every interval-th card comes from mix.
	static List<string> Mix(List<string> source, List<string> mix)
	{
		int interval = source.Count / mix.Count + 1;
		var result = new List<string>();
		int s = 0, m = 0;
		for (int i = 0; i < source.Count + mix.Count; i++)
			result.Add((i + 1) % interval == 0 ? mix[m++] : source[s++]);
		return result;
	}

	static RijndaelManaged Rijndael()
	{
		return new RijndaelManaged { Padding = PaddingMode.PKCS7, Mode = CipherMode.CBC, KeySize = 256, BlockSize = 256 };
	}

	static string Encrypt(string text)
	{
		using (var r = Rijndael())
		using (var enc = r.CreateEncryptor(Encoding.ASCII.GetBytes(Key), Encoding.ASCII.GetBytes(IV))) {
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	static string Decrypt(string base64)
	{
		using (var r = Rijndael())
		using (var dec = r.CreateDecryptor(Encoding.ASCII.GetBytes(Key), Encoding.ASCII.GetBytes(IV))) {
			byte[] cipher = Convert.FromBase64String(base64);
			return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
		}
	}

	// A JSON object from name/value pairs; a value is a string or a list of JSON texts (an array).
	static string Obj(params object[] pairs)
	{
		var parts = new List<string>();
		for (int i = 0; i < pairs.Length; i += 2) {
			var text = pairs[i + 1] as string;
			string value = text != null ? Quote(text) : "[" + string.Join(",", (IEnumerable<string>)pairs[i + 1]) + "]";
			parts.Add(Quote((string)pairs[i]) + ":" + value);
		}
		return "{" + string.Join(",", parts) + "}";
	}

	static string Quote(string s)
	{
		var sb = new StringBuilder("\"");
		foreach (char c in s) {
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
			else sb.Append(c);
		}
		return sb.Append('"').ToString();
	}

	static void Send(HttpListenerContext ctx, string text)
	{
		Send(ctx, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
	}

	static void Send(HttpListenerContext ctx, byte[] body, string contentType)
	{
		ctx.Response.StatusCode = 200;
		ctx.Response.ContentType = contentType;
		ctx.Response.ContentLength64 = body.Length;
		ctx.Response.OutputStream.Write(body, 0, body.Length);
		ctx.Response.Close();
	}
}
