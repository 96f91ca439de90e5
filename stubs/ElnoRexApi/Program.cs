// Stands in for the app's backend (ElnoRexEnvironment.ApiEndpoint): a small HTTP API under /v1, events from events.json, user state in state.json under ELNOREX_API_DATA_DIR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
	builder.WebHost.UseUrls("http://127.0.0.1:5099");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var started = DateTime.UtcNow;
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "events.json")),
	new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var performers = seed.Performers.ToDictionary(p => p.PerformerId);
foreach (var e in seed.Events)
{
	e.Start = started.Date.AddDays(e.StartDay).Add(TimeSpan.Parse(e.StartTime, CultureInfo.InvariantCulture));
	e.End = started.Date.AddDays(e.EndDay).Add(TimeSpan.Parse(e.EndTime, CultureInfo.InvariantCulture));
	foreach (var p in e.Performances)
	{
		p.Start = started.Date.AddDays(p.Day).Add(TimeSpan.Parse(p.Time, CultureInfo.InvariantCulture));
		p.End = p.Start.AddMinutes(p.Minutes);
		p.VotingStart = started.AddMinutes(p.VotingFrom);
		p.VotingEnd = started.AddMinutes(p.VotingTo);
	}
	// Grouped by day and stage, as the app groups consecutive rows.
	e.Performances = e.Performances.OrderBy(p => p.Start.Date).ThenBy(p => p.StageName == null).ThenBy(p => p.StageName, StringComparer.Ordinal).ThenBy(p => p.Start).ToList();
}
var events = seed.Events.ToDictionary(e => e.EventId);

// Users, joins, tallies, votes and purchases are read at the start and written after each change, so a second start finds them.
var gate = new object();
var dataFolder = Environment.GetEnvironmentVariable("ELNOREX_API_DATA_DIR") ?? Path.Combine(".", ".data", "api");
var statePath = Path.Combine(dataFolder, "state.json");
var stateOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
var state = File.Exists(statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), stateOptions) : new State();
var users = state.Users;
var joins = new Dictionary<(string, string), Join>(state.Joins);
var tallies = new Dictionary<(string, string), int>(state.Tallies);
var votes = state.Votes;
var purchases = state.Purchases;

void Save()
{
	Directory.CreateDirectory(dataFolder);
	var saved = new State { Users = users, Joins = joins.ToList(), Tallies = tallies.ToList(), Votes = votes, Purchases = purchases };
	File.WriteAllText(statePath, JsonSerializer.Serialize(saved, stateOptions));
}

// The caller is the token's sub: Rallania-Cloud-Token (Federated) or Authorization (RallaniaCloudProvider); claims are read, not verified.
JsonElement? Claims(HttpContext c)
{
	var token = c.Request.Headers["Rallania-Cloud-Token"].ToString();
	if (token.Length == 0)
		token = c.Request.Headers.Authorization.ToString();
	if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
		token = token.Substring(7);
	var parts = token.Split('.');
	if (parts.Length != 3)
		return null;
	try
	{
		var s = parts[1].Replace('-', '+').Replace('_', '/');
		s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
		var root = JsonDocument.Parse(Convert.FromBase64String(s)).RootElement;
		return Str(root, "sub") is { Length: > 0 } ? root : null;
	}
	catch (Exception)
	{
		return null;
	}
}

IResult Run(HttpContext c, string uid, Func<User, JsonElement, IResult> handle)
{
	var claims = Claims(c);
	if (claims == null)
		return Results.Unauthorized();
	var sub = Str(claims.Value, "sub");
	lock (gate)
	{
		if (uid != "me" && uid != sub)
			return Results.NotFound();
		var known = users.TryGetValue(sub, out var user);
		if (!known)
		{
			users[sub] = user = new User { UserId = sub, Email = Str(claims.Value, "email"), CreatedAt = DateTime.UtcNow };
			user.Username = Str(claims.Value, "cognito:username") ?? user.Email;
			user.UpdatedAt = user.CreatedAt;
		}
		var result = handle(user, claims.Value);
		if (!known || !HttpMethods.IsGet(c.Request.Method))
			Save();
		return result;
	}
}

async Task<JsonElement> Body(HttpContext c)
{
	try
	{
		return (await JsonDocument.ParseAsync(c.Request.Body)).RootElement;
	}
	catch (JsonException)
	{
		return default;
	}
}

IResult Fail(int status, string message) => Results.Json(new { message }, statusCode: status);

int Limit(HttpContext c) => int.TryParse(c.Request.Query["limit"], out var n) && n > 0 ? Math.Min(n, 100) : 20;

// The next page's absolute URL goes into the Link header while more remain.
void Next(HttpContext c, int limit, string cursor, object value) =>
	c.Response.Headers["Link"] = $"<{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}{c.Request.Path}?limit={limit}&{cursor}={value}>; rel=\"next\"";

object UserJson(User u) => new
{
	userId = u.UserId, username = u.Username, email = u.Email, nickname = u.Nickname, firstName = u.FirstName, lastName = u.LastName,
	platformCoins = u.PlatformCoins, offlineCoins = u.OfflineCoins, createdAt = u.CreatedAt, updatedAt = u.UpdatedAt,
};

object EventJson(Event e) => new
{
	eventId = e.EventId, name = e.Name, description = e.Description, banner = e.Banner, website = e.Website, venueName = e.VenueName,
	joinCode = e.JoinCode, maxVoteCount = e.MaxVoteCount, startDateTime = e.Start, endDateTime = e.End,
};

object PerformanceJson(Event e, Performance p)
{
	var performer = performers[p.PerformerId];
	var counts = performer.Songs.Select(s => tallies.GetValueOrDefault((p.PerformanceId, s.SongId))).ToList();
	var total = counts.Sum();
	return new
	{
		eventId = e.EventId, performanceId = p.PerformanceId, performerId = p.PerformerId,
		performer = new { performerId = performer.PerformerId, name = performer.Name, description = performer.Description, banner = performer.Banner, website = performer.Website },
		description = p.Description, stageName = p.StageName, banner = p.Banner, website = p.Website,
		startDateTime = p.Start, endDateTime = p.End, votingStartDateTime = p.VotingStart, votingEndDateTime = p.VotingEnd,
		songs = performer.Songs.Select((s, i) => new { songId = s.SongId, title = s.Title, voteCount = counts[i], score = total == 0 ? 0.0 : (double)counts[i] / total }),
	};
}

// Saving the profile: names from the body, e-mail from the token.
IResult SaveUser(User u, JsonElement claims, JsonElement b)
{
	if (b.ValueKind != JsonValueKind.Object)
		return Fail(400, "A user object is required.");
	u.Email = Str(claims, "email") ?? u.Email;
	u.Nickname = Str(b, "nickname");
	u.FirstName = Str(b, "firstName");
	u.LastName = Str(b, "lastName");
	u.UpdatedAt = DateTime.UtcNow;
	return Results.Json(UserJson(u));
}

// The event is answered only to a user who joined it.
bool Joined(User u, string eventId, out Event e, out Join j)
{
	j = null;
	return events.TryGetValue(eventId ?? "", out e) && joins.TryGetValue((u.UserId, e.EventId), out j);
}

var v1 = app.MapGroup("/v1");

v1.MapGet("/configs/products", () => Results.Json(seed.Products));

v1.MapGet("/users/{uid}", (HttpContext c, string uid) => Run(c, uid, (u, claims) => Results.Json(UserJson(u))));

v1.MapPost("/users", async (HttpContext c) =>
{
	var b = await Body(c);
	return Run(c, "me", (u, claims) => SaveUser(u, claims, b));
});

v1.MapPut("/users/{uid}", async (HttpContext c, string uid) =>
{
	var b = await Body(c);
	return Run(c, uid, (u, claims) => SaveUser(u, claims, b));
});

v1.MapPost("/users/{uid}/events/join", async (HttpContext c, string uid) =>
{
	var b = await Body(c);
	return Run(c, uid, (u, claims) =>
	{
		var code = Str(b, "joinCode")?.Trim();
		if (string.IsNullOrEmpty(code))
			return Fail(400, "joinCode is required.");
		var e = seed.Events.FirstOrDefault(x => string.Equals(x.JoinCode, code, StringComparison.OrdinalIgnoreCase));
		if (e == null)
			return Fail(404, "No event has this join code.");
		if (!joins.ContainsKey((u.UserId, e.EventId)))
		{
			var now = DateTime.UtcNow;
			joins[(u.UserId, e.EventId)] = new Join { EventBonusCoins = e.BonusCoins, CreatedAt = now, UpdatedAt = now };
		}
		return Results.Json(EventJson(e));
	});
});

v1.MapGet("/users/{uid}/events/{eventId}", (HttpContext c, string uid, string eventId) => Run(c, uid, (u, claims) =>
	Joined(u, eventId, out var e, out _) ? Results.Json(EventJson(e)) : Fail(404, "Event not joined.")));

v1.MapGet("/users/{uid}/events/{eventId}/details", (HttpContext c, string uid, string eventId) => Run(c, uid, (u, claims) =>
{
	if (!Joined(u, eventId, out var e, out var j))
		return Fail(404, "Event not joined.");
	return Results.Json(new
	{
		userId = u.UserId, eventId = e.EventId, eventBonusCoins = j.EventBonusCoins, eventCoins = j.EventCoins,
		platformCoins = u.PlatformCoins, offlineCoins = u.OfflineCoins, voteCount = j.VoteCount, createdAt = j.CreatedAt, updatedAt = j.UpdatedAt,
	});
}));

v1.MapGet("/users/{uid}/events/{eventId}/performances", (HttpContext c, string uid, string eventId) => Run(c, uid, (u, claims) =>
{
	if (!Joined(u, eventId, out var e, out _))
		return Fail(404, "Event not joined.");
	var limit = Limit(c);
	var offset = int.TryParse(c.Request.Query["offset"], out var o) && o > 0 ? o : 0;
	if (offset + limit < e.Performances.Count)
		Next(c, limit, "offset", offset + limit);
	return Results.Json(e.Performances.Skip(offset).Take(limit).Select(p => PerformanceJson(e, p)).ToList());
}));

v1.MapGet("/users/{uid}/events/{eventId}/performances/{performanceId}", (HttpContext c, string uid, string eventId, string performanceId) => Run(c, uid, (u, claims) =>
{
	var p = Joined(u, eventId, out var e, out _) ? e.Performances.FirstOrDefault(x => x.PerformanceId == performanceId) : null;
	return p == null ? Fail(404, "No such performance.") : Results.Json(PerformanceJson(e, p));
}));

v1.MapPost("/users/{uid}/votes", async (HttpContext c, string uid) =>
{
	var b = await Body(c);
	return Run(c, uid, (u, claims) =>
	{
		var p = Joined(u, Str(b, "eventId"), out var e, out var j) ? e.Performances.FirstOrDefault(x => x.PerformanceId == Str(b, "performanceId")) : null;
		var song = p == null ? null : performers[p.PerformerId].Songs.FirstOrDefault(s => s.SongId == Str(b, "songId"));
		if (song == null)
			return Fail(404, "No such event, performance or song.");
		var count = b.TryGetProperty("voteCount", out var vc) && vc.TryGetInt32(out var n) ? n : 0;
		if (count < 1)
			return Fail(400, "voteCount must be positive.");
		var now = DateTime.UtcNow;
		if (p.VotingStart >= now || p.VotingEnd < now)
			return Fail(403, "Voting is not open.");
		if (e.MaxVoteCount > 0 && j.VoteCount + count > e.MaxVoteCount)
			return Fail(412, "The event's vote limit would be passed.");
		if (j.EventBonusCoins + j.EventCoins + u.PlatformCoins + u.OfflineCoins < count)
			return Fail(412, "Too few coins.");
		// Coins are spent bonus first, then event, platform and offline.
		var left = count;
		int Spend(int have) { var take = Math.Min(have, left); left -= take; return have - take; }
		j.EventBonusCoins = Spend(j.EventBonusCoins);
		j.EventCoins = Spend(j.EventCoins);
		u.PlatformCoins = Spend(u.PlatformCoins);
		u.OfflineCoins = Spend(u.OfflineCoins);
		j.VoteCount += count;
		j.UpdatedAt = u.UpdatedAt = now;
		tallies[(p.PerformanceId, song.SongId)] = tallies.GetValueOrDefault((p.PerformanceId, song.SongId)) + count;
		var vote = new Vote
		{
			VoteId = votes.Count + 1, UserId = u.UserId, EventId = e.EventId, EventName = e.Name, PerformanceId = p.PerformanceId,
			PerformerName = performers[p.PerformerId].Name, SongId = song.SongId, SongTitle = song.Title, VoteCount = count, CreatedAt = now,
		};
		votes.Add(vote);
		return Results.Json(vote);
	});
});

v1.MapGet("/users/{uid}/votes", (HttpContext c, string uid) => Run(c, uid, (u, claims) =>
{
	var limit = Limit(c);
	var before = int.TryParse(c.Request.Query["before"], out var s) ? s : int.MaxValue;
	var mine = votes.Where(v => v.UserId == u.UserId && v.VoteId < before).OrderByDescending(v => v.VoteId).Take(limit + 1).ToList();
	if (mine.Count > limit)
		Next(c, limit, "before", mine[limit - 1].VoteId);
	return Results.Json(mine.Take(limit).ToList());
}));

// A purchase credits the votes its product id ends in plus the product's bonus, once per store token.
v1.MapPost("/users/{uid}/purchases", async (HttpContext c, string uid) =>
{
	var b = await Body(c);
	return Run(c, uid, (u, claims) =>
	{
		var productId = Str(b, "productId");
		var token = Str(b, "token");
		var number = Regex.Match(productId ?? "", @"(\d+)$");
		if (string.IsNullOrEmpty(token) || !number.Success)
			return Fail(400, "productId ending in a vote count and token are required.");
		if (!purchases.TryGetValue(token, out var purchase))
		{
			var coins = int.Parse(number.Value) + seed.Products.GetValueOrDefault(productId);
			u.PlatformCoins += coins;
			u.UpdatedAt = DateTime.UtcNow;
			purchases[token] = purchase = new Dictionary<string, object>
			{
				["userId"] = u.UserId, ["productId"] = productId, ["purchasedAt"] = Str(b, "purchasedAt"), ["token"] = token,
				["transactionId"] = Str(b, "transactionId"), ["coins"] = coins, ["createdAt"] = u.UpdatedAt,
			};
		}
		return Results.Json(purchase);
	});
});

app.Run();

static string Str(JsonElement e, string name) =>
	e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

class Seed
{
	public Dictionary<string, int> Products { get; set; }
	public List<Performer> Performers { get; set; }
	public List<Event> Events { get; set; }
}

class State
{
	public Dictionary<string, User> Users { get; set; } = new Dictionary<string, User>();
	public List<KeyValuePair<(string, string), Join>> Joins { get; set; } = new List<KeyValuePair<(string, string), Join>>();
	public List<KeyValuePair<(string, string), int>> Tallies { get; set; } = new List<KeyValuePair<(string, string), int>>();
	public List<Vote> Votes { get; set; } = new List<Vote>();
	public Dictionary<string, object> Purchases { get; set; } = new Dictionary<string, object>();
}

class Performer
{
	public string PerformerId { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public string Banner { get; set; }
	public string Website { get; set; }
	public List<Song> Songs { get; set; }
}

class Song
{
	public string SongId { get; set; }
	public string Title { get; set; }
}

class Event
{
	public string EventId { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public string Banner { get; set; }
	public string Website { get; set; }
	public string VenueName { get; set; }
	public string JoinCode { get; set; }
	public int MaxVoteCount { get; set; }
	public int BonusCoins { get; set; }
	public int StartDay { get; set; }
	public string StartTime { get; set; }
	public int EndDay { get; set; }
	public string EndTime { get; set; }
	public List<Performance> Performances { get; set; }
	public DateTime Start, End;
}

class Performance
{
	public string PerformanceId { get; set; }
	public string PerformerId { get; set; }
	public string StageName { get; set; }
	public string Description { get; set; }
	public string Banner { get; set; }
	public string Website { get; set; }
	public int Day { get; set; }
	public string Time { get; set; }
	public int Minutes { get; set; }
	public int VotingFrom { get; set; }
	public int VotingTo { get; set; }
	public DateTime Start, End, VotingStart, VotingEnd;
}

class User
{
	public string UserId, Username, Email, Nickname, FirstName, LastName;
	public int PlatformCoins, OfflineCoins;
	public DateTime CreatedAt, UpdatedAt;
}

class Join
{
	public int EventBonusCoins, EventCoins, VoteCount;
	public DateTime CreatedAt, UpdatedAt;
}

class Vote
{
	public int VoteId { get; set; }
	public string UserId { get; set; }
	public string EventId { get; set; }
	public string EventName { get; set; }
	public string PerformanceId { get; set; }
	public string PerformerName { get; set; }
	public string SongId { get; set; }
	public string SongTitle { get; set; }
	public int VoteCount { get; set; }
	public DateTime CreatedAt { get; set; }
}
