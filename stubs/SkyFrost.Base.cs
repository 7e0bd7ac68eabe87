// Stand-in for the maker's SkyFrost.Base cloud client: only what Program.cs calls. The cloud is the
// folder named by SKYFROST_CLOUD, with Users/<name>, Data/<owner id>/... and Assets/<owner id>/...
using Elements.Core;

namespace SkyFrost.Base;

public record SkyFrostConfig(string CloudPath)
{
    public static SkyFrostConfig DEFAULT_PRODUCTION => new(Environment.GetEnvironmentVariable("SKYFROST_CLOUD"));

    /// <summary>A folder has no SignalR to leave out.</summary>
    public SkyFrostConfig WithoutSignalR() => this;
}

public class SkyFrostInterface(string uid, string secretMachineId, SkyFrostConfig config)
{
    public SkyFrostConfig Platform => config;
    public string CurrentUserID { get; private set; }
    public GroupsManager Groups => field ??= new(this);

    /// <summary>Checks a name and password read from the console against Users/name.</summary>
    public Task<bool> InteractiveConsoleLogin(bool unused)
    {
        Console.Write("Username: ");
        var name = Console.ReadLine() ?? "";
        Console.Write("Password: ");
        var password = Console.ReadLine();
        var file = Path.Combine(config.CloudPath, "Users", name);
        if (!File.Exists(file) || File.ReadLines(file).First() != password)
            return Task.FromResult(false);
        CurrentUserID = "U-" + name;
        UniLog.Log("Logged in as " + CurrentUserID);
        return Task.FromResult(true);
    }
}

/// <summary>The signed-in user's groups: the lines after the password in Users/name.</summary>
public class GroupsManager(SkyFrostInterface cloud)
{
    public List<GroupMembership> CurrentUserMemberships { get; private set; } = [];

    public async Task UpdateCurrentUserMemberships() => CurrentUserMemberships =
        (await File.ReadAllLinesAsync(Path.Combine(cloud.Platform.CloudPath, "Users", cloud.CurrentUserID[2..])))
        .Skip(1).Select(line => line.Split(' ', 2)).Select(p => new GroupMembership(p[0], p[1])).ToList();
}

public record GroupMembership(string GroupId, string GroupName);

public class AccountMigrationConfig
{
    public HashSet<string> GroupsToMigrate { get; set; }
}

/// <summary>An account's data and assets folders, each with a folder for each owner.</summary>
public class AccountDataStore(string userId, string dataPath, string assetsPath)
{
    public string UserId => userId;
    public string[] Folders => [dataPath, assetsPath];
}

public class CloudAccountDataStore(SkyFrostInterface cloud) : AccountDataStore(cloud.CurrentUserID,
    Path.Combine(cloud.Platform.CloudPath, "Data"), Path.Combine(cloud.Platform.CloudPath, "Assets"));

public class LocalAccountDataStore(SkyFrostConfig platform, string userId, string dataPath, string assetsPath)
    : AccountDataStore(userId, dataPath, assetsPath);

public class AccountTransferController(AccountDataStore source, AccountDataStore target, string id,
    AccountMigrationConfig config)
{
    public event Action<string> ProgressMessagePosted;

    /// <summary>Copies the files of the user and of each group; false if any failed.</summary>
    public Task<bool> Transfer(CancellationToken token) => Task.Run(() =>
    {
        var ok = true;
        foreach (var owner in config.GroupsToMigrate.Prepend(source.UserId))
            for (var i = 0; i < 2; i++)
            {
                var from = Path.Combine(source.Folders[i], owner);
                if (!Directory.Exists(from))
                    continue;
                foreach (var file in Directory.EnumerateFiles(from, "*", SearchOption.AllDirectories))
                {
                    token.ThrowIfCancellationRequested();
                    var to = Path.Combine(target.Folders[i], owner, Path.GetRelativePath(from, file));
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(to));
                        File.Copy(file, to, true);
                        ProgressMessagePosted?.Invoke("Downloaded " + to);
                    }
                    catch (Exception ex)
                    {
                        ProgressMessagePosted?.Invoke($"Failed to download {to}: {ex.Message}");
                        ok = false;
                    }
                }
            }
        return ok;
    }, token);
}
